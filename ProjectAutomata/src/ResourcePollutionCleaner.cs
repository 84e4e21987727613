/*
 * Makes a harvestable resource node clean pollution on its own tile. It registers a cleaner with
 * PollutionManager once the world is late-ready and removes it when the node is removed. The
 * terrain flags come from where the node can spawn.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class ResourcePollutionCleaner : MonoBehaviour, ILateWorldReadyListener
    {
        /// <summary>
        /// Holds only the tile under this object, added in Awake.
        /// </summary>
        public List<int> affectedTiles { get; } = new List<int>();
        public float cleanAmount;
        public float cleanSpreadAmount;
        private ResourceNode node;
        private bool registered;
        public PollutionManager.Terrain terrain { get; private set; }

        public bool shoudClean => ShouldClean(node);

        public ResourceNode resourceNode => node;

        private void Awake()
        {
            // Derived from the position at Awake time, so the tile does not follow later moves.
            affectedTiles.Add(Tile.GetIndex(transform.position));
            node = GetComponent<ResourceNode>();
            if (!node)
            {
                Debug.LogError("Could not find resource node. Destroying script");
                Destroy(this);
                return;
            }

            // A land-only node gets GROUND (1) and one that can spawn on both gets ALL (3). A node
            // with neither flag keeps 0.
            if (node.generation.canSpawnOnLand)
                terrain |= PollutionManager.Terrain.GROUND;
            if (node.generation.canSpawnOnWater)
                terrain |= PollutionManager.Terrain.WATER;

            node.OnRemoved += NodeRemoved;
        }

        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            EnableCleaner();
        }

        public void EnableCleaner()
        {
            // Nodes that cannot be harvested are never registered. The registered flag lets
            // DisableCleaner remove only what was added.
            if (!shoudClean) return;

            registered = true;
            // Spread comes before amount in this call, but RemoveCleaner takes only the amount.
            ManagerBehaviour<PollutionManager>.instance.RegisterCleaner(affectedTiles, cleanSpreadAmount, cleanAmount, terrain);
        }

        public void DisableCleaner()
        {
            if (!registered) return;
            registered = false;
            ManagerBehaviour<PollutionManager>.instance.RemoveCleaner(affectedTiles, cleanAmount, terrain);
        }

        private void NodeRemoved(ResourceNode node)
        {
            DisableCleaner();
        }

        public bool ShouldClean(ResourceNode node)
        {
            return node && node.canBeHarvested;
        }
    }
}
