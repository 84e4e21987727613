/*
 * Base for views inside a building panel. It finds the enclosing BuildingPanelViewModel once and
 * exposes that model's building and window controller. The generic subclass resolves a component
 * of type T on that building through a lazy reference.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildingPanelModuleViewModel : MonoBehaviour
    {
        private BuildingPanelViewModel _buildingPanel;

        public BuildingPanelViewModel buildingPanel
        {
            // Caches the parent lookup in the field so later reads skip GetComponentInParent.
            get => _buildingPanel ?? (_buildingPanel = GetComponentInParent<BuildingPanelViewModel>());
        }

        [CanBeNull]
        public Building building => buildingPanel?.building;
        
        public WindowController windowController => buildingPanel.windowController;
        
        /// <summary>
        /// Returns null when the panel has no building instead of querying a missing object.
        /// </summary>
        public T GetComponentOnBuilding<T>() where T: MonoBehaviour => building ? building.GetComponent<T>() : null;
    }

    public class BuildingPanelModuleViewModel<T> : BuildingPanelModuleViewModel where T : MonoBehaviour
    {
        private LazyComponentRef<T> _moduleTarget;

        /// <summary>
        /// Null without a building; otherwise the lazy reference resolves T on the current
        /// building.
        /// </summary>
        public T moduleTarget
            => building ? _moduleTarget.Get(building) : null;
    }
}
