/*
 * Registers the tile indices under a placed object as terrain cutouts with World.Visuals when the
 * component is enabled, and removes the same list when it is disabled, so the two calls stay
 * paired. Objects sitting exactly at the world origin, or with a size of zero or less, register
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class CutoutTerrain : MonoBehaviour {
        [Tooltip("The size of the area in tiles that is cutted.")] public int sizeX = 1;
        [Tooltip("The size of the area in tiles that is cutted.")] public int sizeY = 1;
        [Tooltip("The offset from the own position to the center of the cutting tile")] public Vector2 offset;

        List<int> cutouts;
        private void OnEnable() {
            // if gameobject is pooled, until we flush the pooler we want to disable the cuttings to have propper terrain
            if (transform.position == Vector3.zero)
                return;

            if (sizeX <= 0 || sizeY <= 0)
                return;

            cutouts = new List<int>();
            // rotated center
            var centerIndex = Tile.GetIndex(transform.position + transform.rotation * new Vector3(offset.x, 0, offset.y));

            if (sizeX == 1 && sizeY == 1) {
                cutouts.Add(centerIndex);
            } else {
                for (int z = 0; z < sizeY; z++) {
                    for(int x = 0; x < sizeX; x++) {
                        // Sample points are 0.99 apart in local space and pass through
                        // TransformPoint, so rotation and scale apply. For sizeX 2, the local x
                        // samples are offset.x and offset.x + 0.99.
                        cutouts.Add(Tile.GetIndex(transform.TransformPoint(new Vector3(x * 0.99f + offset.x, 0, z * 0.99f + offset.y))));
                    }
                }
            }

            if(cutouts.Count > 0) {
                World.Visuals.AddCutouts(cutouts);
            }
        }

        private void OnDisable() {
            // Removal is skipped when the World instance or its visuals are unavailable.
            if(cutouts != null && cutouts.Count > 0 && ManagerBehaviour<World>.instance != null && World.Visuals != null) {
                World.Visuals.RemoveCutouts(cutouts);
            }
            cutouts = null;
        }
    }
}
