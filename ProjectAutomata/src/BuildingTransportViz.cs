/*
 * Hides the transport visualisation for this building when it passes to an owner other than the
 * active player, unless _showNonOwned is set, and hides it again when the object is destroyed.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildingTransportViz : MonoBehaviour, IBuildingCreatedCallbackReceiver
    {
        private Building _building;

        [SerializeField]
        private bool _showNonOwned = false;

        public void OnCreated(Building building)
        {
            // The building comes from this object's component, not from the argument.
            this._building = GetComponent<Building>();
            this._building.onOwnerChanged += this.OnOwnerChange;
        }

        private void OnOwnerChange(IActorOwned owned, IActor oldOwner, IActor newOwner)
        {
            if (this._showNonOwned || newOwner == Player.activeActor)
            {
                return;
            }

            this.Hide();
        }

        private void Hide()
        {
            // Hides only when the visualisation currently shows this building, so another
            // building's view stays open.
            if (TransportVisualizationManager.instance &&
                TransportVisualizationManager.instance.building == this._building)
            {
                TransportVisualizationManager.instance.HideTransport();
            }
        }

        private void OnDestroy()
        {
            this.Hide();
            if (this._building)
            {
                this._building.onOwnerChanged -= this.OnOwnerChange;
            }
        }
    }
}
