/*
 * Copies the height, water and biome arrays from the world data that the base class reads off the
 * blackboard into the world, casting each biome value to Biome.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/Import Terrain")]
    public class ImportTerrainWGOperation : ImportWGOperation
    {
        public override WGResult Execute(WGBlackboard blackboard)
        {
            world.height.SetHeightData(worldData.height.ToArray());
            world.water.SetWaterData(worldData.water.ToArray());
            world.biomes.biomes = worldData.biomes.Cast<Biome>().ToArray();

            return WGResult.Success();
        }
    }
}
