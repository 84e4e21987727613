/*
 * Wraps one Building as a construction bar entry. The constructor picks the entry's icon, and the
 * properties read label, description, cost, active state and locked state from the building and
 * from global singletons. Invoke stops other edit modes and starts placing the building. Every
 * entry hands the build mode the same static callback, which forwards each completed placement to
 * the static built event.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildingConstructionBarMenuEntryViewModel : ConstructionBarMenuEntryViewModel
    {
        public Building building { get; }

        public static event System.Action<Building> built;
        
        /// <summary>
        /// Icon precedence: a non-null sprite from an IBuildingConstructionBarIconImageProvider
        /// component replaces the building's own icon, and defaultIcon is used only when the result
        /// is still missing.
        /// </summary>
        public BuildingConstructionBarMenuEntryViewModel(Building building, Sprite defaultIcon)
        {
            this.building = building;
            image = this.building.constructionBarIcon;

            var customImgProvider = building.GetComponent<IBuildingConstructionBarIconImageProvider>();
            if (customImgProvider != null)
            {
                var customImage = customImgProvider.GetIcon();
                if (customImage != null)
                {
                    image = customImage;
                }
            }

            if (!image)
            {
                image = defaultIcon;
            }
        }

        private static void OnBuilt(Building building)
        {
            built?.Invoke(building);
        }
        
        public override Sprite image { get; }
        public override string name => building.constructionBarLabel;

        public override string description
        {
            get
            {
                // Falls back to the building name when the description is null or empty.
                if (string.IsNullOrEmpty(building.description))
                    return building.buildingName;
                return building.description;
            }
        }

        public override string cost => Currency.ToString(building.GetLocalPlayerCost());

        public override bool isActive =>
            BuildBuildingMode.instance.enabled && BuildBuildingMode.instance.currentPrefab == building;

        /// <summary>
        /// The entry is locked when there is no active player, or when the scenario does not
        /// override the tech tree and the player's tree has not unlocked this building.
        /// </summary>
        public override bool isLocked => Player.activeActor == null ||
                                         (!ScenarioManager.instance.CanBuildAnythingRegardlessOfTechTree() &&
                                          !Player.activeActor.techTree.IsBuildingUnlocked(building));

        /// <summary>
        /// One static delegate shared by all entries, so PrepareAndStart receives the same instance
        /// on every Invoke.
        /// </summary>
        private static System.Action<Building> _onBuiltAction = OnBuilt;

        public override void Invoke()
        {
            EditMode.StopEditModes();
            BuildBuildingMode.instance.PrepareAndStart(building, _onBuiltAction);
            EventDispatcher.instance.DispatchEvent(new ConstructionBarBuildingSelectEvent(building));
        }
    }
}
