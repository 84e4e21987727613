using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Requires the player to build the configured building on one tile facing one direction. A
    /// preview of it stands there while the objective is active, and TutorialManager allows
    /// building nowhere else.
    /// </summary>
    [TutorialObjectiveName("Build Building")]
    public class BuildBuildingTutorialObjective : TutorialObjective
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building building;

        /// <summary>
        /// Defaults to -1, so a real tile must be set; otherwise nothing can be built.
        /// </summary>
        public int tile = -1;
        public Direction direction;

        private GameObject _preview;

        /// <summary>
        /// The preview is only removed in OnCompleted.
        /// </summary>
        public override bool canBeInterrupted => false;

        public bool CanBuildAt(int tile, Direction direction)
        {
            return tile == this.tile && direction == this.direction;
        }

        public override void OnActivated()
        {
            base.OnActivated();

            if (!building || !Tile.IsValid(tile))
                return;

            _preview = Building.CreateTemporaryVisualization(building, direction, ManagerBehaviour<TutorialManager>.instance.previewMaterial);
            if (_preview)
            {
                _preview.transform.position = World.Pos(tile);
                _preview.transform.rotation = Tile.GetRotation((byte) direction);
            }
        }

        public override void OnCompleted()
        {
            if (_preview)
                Destroy(_preview);
            _preview = null;

            base.OnCompleted();
        }

        /// <summary>
        /// Done once the configured building stands on the tile.
        /// </summary>
        public override bool CheckCompleted(object action)
        {
            var placed = action as BuildingPlacedGameAction;
            if (placed == null || !placed.building)
                return false;

            return placed.building.prefab == building && placed.building.tile == tile;
        }
    }
}
