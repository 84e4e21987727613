/*
 * An asset holding spawn and respawn settings for a resource node type, plus the per-difficulty
 * ranges from which a node's starting amount is drawn.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/ResourceNodeGeneration")]
    public class ResourceNodeGeneration : ScriptableObject
    {
        public int minDensity;
        public int maxDensity;
        public RangedInt[] initialAmountMap;

        public SpawnType spawnType;
        public RangedInt spawnRadius;

        public BlockReason blockReason;

        public bool respawnable;
        public RangedInt respawnRadius;

        public RangedInt respawnTime;

        public bool canSpawnOnLand => spawnType == SpawnType.Land;
        public bool canSpawnOnWater => spawnType == SpawnType.Water;

        public float spawnedAmountMultiplier = 1f;

        /// <summary>
        /// The difficulty value indexes initialAmountMap. Outside its range the result is 0;
        /// otherwise it is a value between that entry's min and max, taken from the world's
        /// deterministic random source.
        /// </summary>
        public int GetInitialAmount(int difficulty)
        {
            if (difficulty < 0 || difficulty >= initialAmountMap.Length) 
                return 0;
            return ManagerBehaviour<World>.instance.deterministicRandom.Next(initialAmountMap[difficulty].min, initialAmountMap[difficulty].max);
        }

        public enum SpawnType
        {
            Land,
            Water
        }
    }
}
