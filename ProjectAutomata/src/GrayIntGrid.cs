/*
 * Stores a w by h int grid in one flat array surrounded by border cells holding GRAY. Neighbor
 * indices come from adding fixed offsets, which always stay inside the array for any real cell.
 * Rows have stride w+1: one extra column acts as both the right border of row y and the left
 * border of row y+1. There is also a gray row above and below and one final slot. DistanceGrid
 * relies on this layout to run a search with no edge checks.
 */
using System;
using System.Text;
using UnityEngine;
using System;
using System.Linq;

namespace ProjectAutomata {
    public class GrayIntGrid {
        /// <summary>
        /// Value written into every border cell; interior cells start at 0.
        /// </summary>
        public readonly int GRAY;
        public readonly int[] grid;
        public readonly int w;
        public readonly int h;

        /// <summary>
        /// Flat-index offsets to the eight neighbors. With row stride w+1, UP is -(w+1) and UL is
        /// -(w+2).
        /// </summary>
        public readonly int UP;
        public readonly int DN;
        public readonly int LT;
        public readonly int RT;
        public readonly int UL;
        public readonly int UR;
        public readonly int DL;
        public readonly int DR;
        
        /// <summary>
        /// The first four entries are the cardinals, which the four-neighbor methods rely on by
        /// reading directions directly.
        /// </summary>
        private readonly int[] directions;
        private readonly int[] cardinals;

        /// <summary>
        /// Example with w=3, h=2: UL of (0,0) is slot 0, the UP loop covers 1 to 3, the LT loop
        /// covers 4 and 8, DL of (0,1) is 12, the DN loop covers 13 to 15 and DR of (2,1) is 16.
        /// This marks every border slot.
        /// </summary>
        private void InitGrayValues() {
            grid[Index(0,0) + UL] = GRAY;
            grid[Index(0, h - 1) + DL] = GRAY;
            grid[Index(w-1, h - 1) + DR] = GRAY;
            
            for (int x = 0; x < w; x++) {
                grid[Index(x, 0) + UP] = GRAY;
                grid[Index(x, h- 1) + DN] = GRAY;
            }
            
            for (int y = 0; y < h; y++) {
                grid[Index(0, y) + LT] = GRAY;
            }
        }

        public GrayIntGrid(int w, int h, int grayValue) {
            this.w = w;
            this.h = h;
            // For w=3, h=2 this is 4*4+1 = 17 slots.
            grid = new int[(w + 1) * (h + 2 )+ 1];
            
            GRAY = grayValue;
            
            UP = -w - 1;
            DN = +w + 1;
            LT = -1;
            RT = 1;
            UL = UP + LT;
            UR = UP + RT;
            DL = DN + LT;
            DR = DN + RT;
            
            directions = new[] { UP, DN, LT, RT, UL, UR, DL, DR };
            cardinals = new[] { UP, DN, LT, RT };
            InitGrayValues();
        }
        
        /// <summary>
        /// Reads the source row-first (arr[y,x]); the width is GetLength(1) and the height is
        /// GetLength(0).
        /// </summary>
        public static GrayIntGrid ConstructFromArray(int[,] arr, int grayIntValue) {
            GrayIntGrid grid = new GrayIntGrid(arr.GetLength(1), arr.GetLength(0), grayIntValue);
            
            for (int y = 0; y < grid.h; y++) {
                for (int x = 0; x < grid.w; x++) {
                    grid[x, y] = arr[y, x];
                }
            }
            
            return grid;
        }

        /// <summary>
        /// The result is indexed x-first: arr[x,y].
        /// </summary>
        public int[,] To2DArray() {
            int[,] arr = new int[w, h];
            
            for (int y = 0; y < h; y++) {
                for (int x = 0; x < w; x++) {
                    arr[x, y] = this[x, y];
                }
            }
            return arr;
        }

        public int this[int x, int y] {
            get => grid[Index(x, y)];
            set => grid[Index(x, y)] = value;
        }

        /// <summary>
        /// Example with w=3: (0,0) maps to 5 and (2,1) to 11. Index(w,y) equals Index(-1,y+1),
        /// which is the shared border column.
        /// </summary>
        public int Index(int x, int y) {
            return (y + 1) * (w + 1) + 1 + x;
        }

        /// <summary>
        /// The result array must hold at least eight entries, filled in the order of directions.
        /// </summary>
        public void AssignAdjacent8(ref int[] result, int x, int y) {
            int cellIndex = Index(x, y);
            for (int i = 0; i < directions.Length; i++) {
                result[i] = cellIndex + directions[i];
            }
        }
        
        public void AssignAdjacent8(ref int[] result, int cellIndex) {
            for (int i = 0; i < directions.Length; i++) {
                result[i] = cellIndex + directions[i];
            }
        }
        
        /// <summary>
        /// The result array must hold at least four entries: up, down, left, right.
        /// </summary>
        public void AssignAdjacent4(ref int[] result, int x, int y) {
            int cellIndex = Index(x, y);
            for (int i = 0; i < cardinals.Length; i++) {
                result[i] = cellIndex + directions[i];
            }
        }
        
        public void AssignAdjacent4(ref int[] result, int cellIndex) {
            for (int i = 0; i < cardinals.Length; i++) {
                result[i] = cellIndex + directions[i];
            }
        }

        /// <summary>
        /// Prints interior cells only, space-separated, one row per line.
        /// </summary>
        public override string ToString() {
            StringBuilder str = new StringBuilder();
            foreach (int y in Enumerable.Range(0, h)) {
                foreach (int x in Enumerable.Range(0, w)) {
                    if (x != 0) {
                        str.Append(" ");
                    }
                    str.Append(this[x, y]);
                }
                str.Append("\n");
            }
            return str.ToString();
        }

        /// <summary>
        /// Compares the whole flat array including the border, so grids with different GRAY values
        /// are unequal.
        /// </summary>
        public override bool Equals(object obj) {
            GrayIntGrid grid = obj as GrayIntGrid;
            if (grid == null) {
                return false;
            }

            if (w != grid.w || h != grid.h) {
                return false;
            }

            return this.grid.SequenceEqual(grid.grid);

        }
    }
}
