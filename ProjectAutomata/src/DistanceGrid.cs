/*
 * Computes, for each cell of a w by h grid, the number of four-way steps to the nearest cell where
 * source returns true. It uses a breadth-first search that starts from all source cells at once.
 * Distances live in a GrayIntGrid whose border cells hold int.MinValue; that never equals the
 * unvisited marker, so the search stops at the edges without bounds checks. With no source cells,
 * every cell stays at int.MaxValue.
 */
using System;
using System.Linq;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata {
    public class DistanceGrid {
        private int w;
        private int h;

        private GrayIntGrid distances;

        private const int INFINITE_DISTANCE = int.MaxValue;

        /// <summary>
        /// Array-backed queue that never reuses slots; w*h slots are enough because each cell is
        /// added at most once, either as a source or when first reached.
        /// </summary>
        private class FastIntQueue {
            private int startIndex;
            private int endIndex;
            private int[] data;

            public FastIntQueue(int maxAdds) {
                startIndex = 0;
                endIndex = 0;
                data = new int[maxAdds];
            }

            public int Size() {
                return endIndex - startIndex;
            }

            public void AddBack(int val) {
                data[endIndex++] = val;
            }

            public int RemoveFront() {
                return data[startIndex++];
            }
            
            
        }

        public DistanceGrid(int w, int h, Func<int,int,bool> source) {
            this.w = w;
            this.h = h;

            distances = new GrayIntGrid(w, h, int.MinValue);
            
            CalculateDistances(source);
        }

        private void CalculateDistances(Func<int, int, bool> source) {
            FastIntQueue queue = new FastIntQueue(w * h);
            for (int y = 0; y < h; y++) {
                for (int x = 0; x < w; x++) {
                    int index = distances.Index(x, y);
                    if (source(x, y)) {
                        distances.grid[index] = 0;
                        queue.AddBack(index);
                    } else {
                        distances.grid[index] = INFINITE_DISTANCE;
                    }
                }
            }
            
            int[] offsets = new int[4];

            while (queue.Size() > 0) {
                int cellIndex = queue.RemoveFront();
                // Breadth-first order means the first time a cell is reached is through a shortest
                // path, so it is never updated again.
                int dist = distances.grid[cellIndex];
                
                // Border neighbors hold int.MinValue and are skipped by the check below.
                distances.AssignAdjacent4(ref offsets, cellIndex);
                foreach (int t in offsets) {
                    if (distances.grid[t] == INFINITE_DISTANCE) {
                        // Example on a 3 by 1 grid with a source only at x=0: the cells get 0, 1
                        // and 2.
                        distances.grid[t] = dist + 1;
                        queue.AddBack(t);
                    }
                }
            }
        }

        public int this[int x, int y] => distances[x, y];

        public GrayIntGrid GetInternalGrid() {
            return distances;
        }
    }
}
