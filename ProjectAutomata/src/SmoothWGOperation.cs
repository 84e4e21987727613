/*
 * Smooths the terrain height grid by replacing each height with the rounded mean of its eight
 * neighbours, leaving a band along the map border untouched. The first pass evaluates every entry.
 * Each later pass re-evaluates only the neighbours of entries that changed in the previous pass,
 * stopping after passes rounds or once nothing changes. Within a pass, new heights are collected
 * in parallel into two matching lists and written by ApplyPass only afterwards, so every read in a
 * pass sees the heights from before it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu( menuName = "Rise of Industry/WG/Operations/Smooth" )]
    public class SmoothWGOperation : WGOperation
    {
        public int borderKeepSize;
        public int passes;

        public override WGResult Execute(WGBlackboard blackboard)
        {
            // Skip smoothing if there was an imported heightmap
            if (ImportHeightmapWGOperation.HeightmapImported(blackboard))
            {
                return WGResult.Success();
            }

            if (passes <= 0)
            {
                return WGResult.Success();
            }

            byte[] heightData =  world.height.GetHeightData();
            var currentHeights = new List<byte>();
            var changedTiles = new List<int>();
            var edgesToProcess = new List<int>();
            var lockObj = new object();

            int borderSize = Mathf.Max(borderKeepSize, 1); // Outer tiles should be rough!
            // Both lists grow together under one lock, so entry i of each describes the same edge,
            // which ApplyPass relies on.
            Parallel.For(heightData.Length, WORLD_PARALLEL_BATCH_SIZE, SmoothEdgeRange);

            ApplyPass(heightData, changedTiles, currentHeights); // Always at least one pass! Then check changed tiles.

            // Try extra passes until nothing changes.
            for (int i = 1; i < passes && changedTiles.Count > 0; ++i)
            {
                currentHeights.Clear();
                edgesToProcess.Clear();
                for (int j = 0; j < changedTiles.Count; ++j) { edgesToProcess.Add(changedTiles[j]); }
                changedTiles.Clear();
                // A changed edge is re-evaluated only if it neighbours another changed edge. A
                // neighbour of several changed edges is evaluated several times, but heights don't
                // change until ApplyPass, so every copy carries the same value.
                Parallel.ForEach(edgesToProcess, SmoothChangedEdges);
                ApplyPass(heightData, changedTiles, currentHeights);
            }

            return WGResult.Success();

            // ----------------------------------------------------------------------------------

            void SmoothEdgeRange(int edge)
            {
                if (!TileEdge.IsValidAndNotBorder(TileEdge.GetCoordinates(edge), borderSize))
                {
                    return;
                }
                byte height = SmoothHeight(heightData, edge);
                if (height != heightData[edge])
                {
                    lock (lockObj)
                    {
                        currentHeights.Add(height);
                        changedTiles.Add(edge);
                    }
                }
            }


            void SmoothChangedEdges(int edge)
            {
                Int2 coord = TileEdge.GetCoordinates(edge);
                if (!TileEdge.IsValidAndNotBorder(coord, borderSize))
                {
                    return;
                }
                foreach (Int2 dir in Tile.dir8I)
                {
                    Int2 neighbor = coord + dir;
                    if (!TileEdge.IsValidAndNotBorder(neighbor, borderSize))
                    {
                        continue;
                    }
                    int index = TileEdge.GetIndex(neighbor);
                    byte value = SmoothHeight(heightData, index);
                    if (value != heightData[index])
                    {
                        lock (lockObj)
                        {
                            currentHeights.Add(value);
                            changedTiles.Add(index);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Reads all eight neighbours without bounds checks, so callers pass only edges that passed
        /// IsValidAndNotBorder. The edge's own height plays no part. Example: neighbours summing to
        /// 803 give 100.375, which rounds to 100.
        /// </summary>
        byte SmoothHeight(byte[] heightData, int edge)
        {
            int sum = 0;
            foreach (Int2 dir in Tile.dir8I)
            {
                sum += heightData[TileEdge.GetIndex(TileEdge.GetCoordinates(edge) + dir)];
            }
            return ( byte )Mathf.RoundToInt(sum * 0.125f);
        }


        /// <summary>
        /// Writes heights[i] to edges[i], so both lists must have the same length.
        /// </summary>
        void ApplyPass(byte[] heightData, List<int> edges, List<byte> heights)
        {
            for (int i = 0; i < edges.Count; ++i)
            {
                int index = edges[ i ];
                byte height = heights[ i ];
                heightData[ index ] = height;
            }
        }
    }
}
