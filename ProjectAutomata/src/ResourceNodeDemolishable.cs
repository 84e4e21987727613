/*
 * A resource node the player can demolish through IDemolishable at a configured cost. It can
 * record a stat when the active player demolishes it and can demolish itself when something is
 * built on it.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class ResourceNodeDemolishable : ResourceNode, IDemolishable 
    {
        [Header("Demolishable")] 
        public Stat demolishStat;
        public double demolishCost = 100;

        public bool allowOnlyScenarioEditorDemolish;
        public bool demolishWhenBuiltOnTop;

        private LazyComponentRef<StandardDemolishableRenderer> _demolishableRenderer;

        public GameObject visualization => visuals.visualization;

        public bool requiresPopup => false;

        /// <summary>
        /// The cost is negated to express it as a refund amount.
        /// </summary>
        public double refundAmount => -demolishCost;

        public string demolishSound => "DemolishTree";

        /// <summary>
        /// Replaces the base behaviour, so the visuals are not told about a building placed on top.
        /// </summary>
        public override void OnBuiltOnTop(Building building)
        {
            if (demolishWhenBuiltOnTop)
                OnDemolish(building.buildingOwner);
        }

        public IDemolishableRenderer demolishableRenderer
        {
            get
            {
                // Statically batched visuals act as their own renderer; otherwise the renderer
                // component is fetched lazily.
                if (visuals.staticlyBatchResource) 
                    return visuals;
                return _demolishableRenderer.Get(this);
            }
        }

        public void OnDemolish(IActor demolisher)
        {
            if (demolisher == Player.activeActor && demolishStat != null)
                demolishStat.SetValue(1, true);
            // Remove destroys the GameObject only later, so OnDestroy is called now to clear the
            // visuals and spatial tree at once. Its guard flag turns Unity's later call into a
            // no-op.
            Remove(this);
            OnDestroy();
        }

        public void DestroyDemolishable()
        {
            demolishableRenderer.OnDisableHighlight();
        }

        Transform IDemolishable.transform => transform;
    }
}
