/*
 * Yields start, then the indices along an outward square spiral around it on a grid sizeX cells
 * wide, turning through Tile.Rotate after each leg; legs run 1, 1, 2, 2, 3 and so on until one
 * would exceed the larger side.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	public class EnumeratorHelper
	{
		public static IEnumerable<int> Square(int start, int sizeX, int sizeY)
		{
			yield return start;

			int x = start % sizeX;
			int y = start / sizeX;
			int dx = 1;
			int dy = 0;
			int c = 1;
			int cmax = Math.Max(sizeX, sizeY);
			bool inc = false;

			while (true)
			{
				for (int i = 0; i < c; i++)
				{
					x += dx;
					y += dy;

					// Border cells are stepped over without being yielded; start itself is yielded
					// unchecked.
					if (x > 0 && x < sizeX - 1 && y > 0 && y < sizeY - 1)
					{
						yield return x + y * sizeX;
					}
				}

				Tile.Rotate(ref dx, ref dy);
				if (inc)
				{
					if (++c > cmax)
					{
						yield break;
					}
				}

				inc = !inc;
			}
		}
	}
}
