/*
 * Makes a harvestable resource node clean its own tile through PollutionManager's single-tile
 * cleaner calls. It registers once the world is late-ready and removes the cleaner when the node
 * is removed.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ResourcePollutionCleanerSingleTile : MonoBehaviour, ILateWorldReadyListener
    {
        public float cleanAmount;
        /// <summary>
        /// When set, nothing is registered at late-ready. The component only records that it is
        /// registered if the node can be harvested, so a later DisableCleaner still removes the
        /// cleaning amount.
        /// </summary>
        public bool preloaded;
        private ResourceNode _node;
        private bool _registered;

        public ResourceNode resourceNode => _node;
        private void Awake()
        {
            _node = GetComponent<ResourceNode>();
            if (!_node)
            {
                Debug.LogError("Could not find resource node. Destroying script");
                Destroy(this);
                return;
            }

            _node.OnRemoved += NodeRemoved;
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (!preloaded)
            {
                EnableCleaner();
            }
            else
            {
                _registered = ShouldClean(_node);
            }
        }

        public void EnableCleaner()
        {
            if (!ShouldClean(_node))
                return;
            _registered = true;
            // The tile index is recomputed from the current position, so register and remove only
            // match if the object has not moved.
            ManagerBehaviour<PollutionManager>.instance.RegisterCleanerSingleTile(Tile.GetIndex(transform.position), cleanAmount);
        }

        public void DisableCleaner()
        {
            if (!_registered)
                return;
            _registered = false;
            ManagerBehaviour<PollutionManager>.instance.RemoveCleanerSingleTile(Tile.GetIndex(transform.position), cleanAmount);
        }

        private void NodeRemoved(ResourceNode node)
        {
            DisableCleaner();
        }

        public static bool ShouldClean(ResourceNode node)
        {
            // A null node gives false, since the comparison with true fails.
            return node?.canBeHarvested == true;
        }
    }
}
