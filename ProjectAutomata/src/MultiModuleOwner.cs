/*
 * Lets one building hold modules of several prefabs, at most one of each, and exposes its radius
 * as an area of effect.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// A moduleOwner that allows different modules to be built in the same building
    /// Using the component will show all the buildings that have <see cref="MultiModuleOwner.prefabsCategory"/>
    /// </summary>
    [SavegameEntityComponent]
    public class MultiModuleOwner : ModuleOwner, IAreaOfEffectProvider
    {
        [GameDataObjectProperty]
        public BuildingCategory prefabsCategory;

        public bool CanBuild(Building prefab)
        {
            // Allows one module per prefab: false if any existing module was built from it.
            return prefab != null && modules.All(m => m.building.prefab != prefab);
        }

        #region IAoeProvider
        public int aoePriority {
            get { return 0; }
        }

        public float aoeRadius {
            // The area of effect uses the owner's tile radius.
            get { return radius; }
        }

        /// <summary>
        /// Set when this owner starts build mode, and cleared by OnStopBuildingInBuildMode.
        /// </summary>
        public bool isEnabled { get; set; }
        #endregion

        public void StartBuildNode(Building prefab)
        {
            if (!CanBuild(prefab))
            {
                return;
            }

            // Build mode that is already running is left untouched, so nothing happens in that
            // case.
            if (!BuildBuildingMode.instance.isActiveAndEnabled)
            {
                BuildBuildingMode.instance.PrepareAndStart(prefab, null, gameObject);
                isEnabled = true;

                if (moduleCount > 0)
                {
                    // Uses the last module's rotation for the new one.
                    BuildBuildingMode.instance.rotation = (Direction) modules[moduleCount - 1].building.transform.rotation.GetDirection();
                }

                var outline = GetComponent<BuildingOutline>();
                if (outline)
                {
                    outline.ToggleHighlight(true, true);
                }
            }
        }

        void OnStopBuildingInBuildMode()
        {
            isEnabled = false;
        }
    }
}
