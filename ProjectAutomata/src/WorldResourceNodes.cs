using System;
using System.Collections.Generic;

namespace ProjectAutomata {
    /// <summary>
    /// The resource node on each tile, a spatial index of all nodes for range searches, and the
    /// nodes' savegame data grouped by prefab name.
    /// </summary>
    public class WorldResourceNodes : WorldComponent {
        [NonSerialized] public ResourceNode[] resourceNodes;

        public ISpatialCollection2D<ResourceNode> resourceNodeQuadTree { get; private set; }

        /// <summary>
        /// Called with the tile of a node that was removed from the world.
        /// </summary>
        public Action<int> OnResourceDestroyed;

        public override void OnPrepareWorld() {
            base.OnPrepareWorld();

            resourceNodes = new ResourceNode[World.SizeIndex];
            resourceNodeQuadTree = new GridCollection2D<ResourceNode>(node => Tile.GetCoordinates(node.transform.position),
                World.Size, World.REGION_SIZE);
        }

        public ResourceNode GetResource(int tile) {
            return resourceNodes[tile];
        }

        /// <summary>
        /// Keyed by the prefab's name, which WorldInitializer.LoadSavegame looks up in GameData.
        /// </summary>
        public Dictionary<string, List<SavegameResourceNodeData>> GetResourceNodesData() {
            var data = new Dictionary<string, List<SavegameResourceNodeData>>();
            foreach (ResourceNode node in resourceNodes) {
                if (node == null)
                    continue;

                if (!data.TryGetValue(node.prefab.name, out List<SavegameResourceNodeData> nodes))
                    data.Add(node.prefab.name, nodes = new List<SavegameResourceNodeData>());
                nodes.Add(node.GetSaveData());
            }

            return data;
        }
    }
}
