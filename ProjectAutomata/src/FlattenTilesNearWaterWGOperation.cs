/*
 * Sets to 12 the edge heights of land tiles near any edge below 12. Execute seeds a strength map
 * with radius at those low tiles. For radius passes, each remaining tile then takes the best
 * neighbor strength minus the step length, so strength fades with distance. Finally, every tile
 * with positive strength and height at or above 12 is set to 12.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/WG/Operations/Flatten Tiles Near Water")]
    public class FlattenTilesNearWaterWGOperation : WGOperation
    {
        public int radius = 4;
        private List<Int2> offsets;
        
        public override void Initialize(World world)
        {
            base.Initialize(world);
            offsets = new List<Int2>();
            // The loops stop at radius - 1, so radius 4 covers -4..3 on each axis, keeping only
            // offsets inside the circle.
            for (var i = -radius; i < radius; i++)
            {
                for (var j = -radius; j < radius; j++)
                {
                    if (new Vector2(i, j).magnitude <= radius)
                        offsets.Add(new Int2(i, j));
                }
            }
            
        }

        public override WGResult Execute(WGBlackboard blackboard)
        {
            var flatten = new float[World.SizeIndex];
            var leftTiles = new HashSet<int>();
            for (var i = 0; i < World.SizeIndex; i++)
            {
                var coordinates = Tile.GetCoordinates(i);
                var edgeIndex = TileEdge.GetIndex(coordinates);
                // Tiles whose edge height is below 12 start at full strength. The rest wait to be
                // reached.
                if (World.Height.GetEdgeHeight(edgeIndex) < 12)  
                {
                    flatten[i] = radius;
                }
                else
                {
                    leftTiles.Add(i);
                }
            }

            // Each pass spreads strength about one ring further from the low tiles.
            for (var r = 0; r < radius; r++)
            {
                var currentTile = ListPool<int>.Get();
                currentTile.AddRange(leftTiles);
                // Tiles in the same pass read the strengths of the pass before, which no tile of
                // this pass writes, so the threads' order changes nothing; only the set removal is
                // locked.
                var previous = (float[]) flatten.Clone();
                Parallel.For(currentTile.Count, WORLD_PARALLEL_BATCH_SIZE, i =>
                {
                    var currI = currentTile[i];
                    var coordinates = Tile.GetCoordinates(currI);
                    var max = 0f;
                    foreach (var dir in Tile.dir8I)
                    {
                        var newCoords = coordinates + dir;
                        // The index is computed before the validity check but only used when the
                        // check passes.
                        var index = Tile.GetIndex(newCoords);
                        if (Tile.IsValid(newCoords))
                            max = Mathf.Max(
                                previous[index] - new Vector2(dir.x,
                                    dir.y).magnitude, max);
                    }
                    
                    flatten[currI] = max;
                    // Reached tiles leave the set, so later passes keep their strength unchanged.
                    if (max > 0)
                    {
                        lock (leftTiles)
                        {
                            leftTiles.Remove(currI);
                        }
                    }
                });
                ListPool<int>.Return(currentTile);
            }

            for (var i = 0; i < flatten.Length; i++)
            {
                var currEdgeIndex = TileEdge.GetIndex(Tile.GetCoordinates(i));
                var height = World.Height.GetEdgeHeight(currEdgeIndex);
                // Low tiles are left as they are. Only tiles at or above 12 within reach are set
                // to 12.
                if (flatten[i] > 0 && height >= 12)
                {
                    World.Height.SetEdgeHeight(currEdgeIndex, (byte) 12);
                }
            }

            return WGResult.Success();
        }
    }
}
