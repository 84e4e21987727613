using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{

    /// <summary>
    /// Place it on normal MA-like growable resource like tree.
    /// If tree is grown or respawned in pollution area, it will kill the tree.
    /// </summary>
    public class TreePassivePollutionEffect : PassivePollutionEffect
    {
        [GameDataObjectProperty(typeof(ResourceNode))]
        public ResourceNode deadResourcePrefab;

        public bool destroyNonHarvestable;

        private ResourceNode _node;

        private void Awake()
        {
            _node = GetComponent<ResourceNode>();
            if (_node == null)
            {
                // Without a node, ApplyEffect would have nothing to remove, so the component
                // removes itself.
                Destroy(this);
            }
        }

        /// <summary>
        /// Respawn/grow or destroy tree after it becomes polluted (called after each respawn or initialization)
        /// </summary>
        public override void ApplyEffect()
        {
            // The node is removed first. The dead replacement is then made on the same tile.
            ResourceNode.Remove(_node);
            
            // Check if we can't harvest it, like if it's a young tree, or the tree itself. Resource can be also structural resource.
            // destroyNonHarvestable destroys non-harvestable tree - so you can find a dead tree somewhere in the map.
            if (_node.canBeHarvested || !destroyNonHarvestable)
            {
                if (deadResourcePrefab)
                {
                    ResourceNode.Create(deadResourcePrefab, Tile.GetIndex(transform.position));
                }
            }
        }

        protected override List<int> GenerateAffectedTiles()
        {
            // A tree only watches its own tile.
            return new List<int>{Tile.GetIndex(transform.position)};
        }
    }
}
