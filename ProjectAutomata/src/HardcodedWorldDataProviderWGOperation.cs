/*
 * Returns the serialized worldData asset to the base provider operation, the same reference on
 * every call.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/World Data Providers/Hardcoded")]
    public class HardcodedWorldDataProviderWGOperation : WorldDataProviderWGOperation
    {
        public WorldData worldData;

        protected override WorldData GetWorldData()
        {
            return worldData;
        }
    }
}
