/*
 * Marks a region mesh as water and holds its normal-map tiling.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class RegionMesh : MonoBehaviour
    {
        public bool isWater = false;
        public float waterNormalMapTilingPerRegion = 0.125f;
    }
}
