/*
 * Builds a score grid over sizeX by sizeY tiles and picks high-scoring, spread-out tiles from it.
 * The constructor spreads each interior tile's evaluator value over its neighbourhood through a
 * distance falloff kernel, pins a border band to -15, then box-smooths the grid. GetTiles
 * repeatedly takes the highest tile and adds applyWeightToArea around it, which lowers nearby
 * scores so later picks move elsewhere.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class LoveGrid
	{
		private float[][] _loveGrid;
		private float[][] _localSmoothGrid;
		private int sizeX;
		private int sizeY;
		private int MinTileDistanceFromBorder;
		private int EffectRadius = 3;

		public LoveGrid(int sizeX, int sizeY, int EffectRadius, Func<int, int, float> valueEvaluator, int MinTileDistanceFromBorder = 0, int smoothradius = 3)
		{
			this.sizeX = sizeX;
			this.sizeY = sizeY;
			this.EffectRadius = EffectRadius;
			this.MinTileDistanceFromBorder = MinTileDistanceFromBorder;

			// The kernel has side 2R+1 and holds 2R minus the Manhattan distance from its centre;
			// for R = 3 the centre is 6, an axis end 3 and a corner 0.
			_localSmoothGrid = new float[EffectRadius * 2 + 1][];

			int penalizationThreshold = EffectRadius * 2;

			for (int i = -EffectRadius; i <= EffectRadius; i++)
			{
				_localSmoothGrid[EffectRadius + i] = new float[EffectRadius * 2 + 1];

				for (int j = -EffectRadius; j <= EffectRadius; j++)
				{
					_localSmoothGrid[EffectRadius + i][EffectRadius + j] = penalizationThreshold - (Math.Abs(i) + Math.Abs(j));
				}
			}

			MakeLoveGrid(valueEvaluator);
			// Smoothing always uses factor 3.
			Smooth(3, smoothradius);
		}

		/// <summary>
		/// Get has no bounds check, while Set silently ignores out-of-range coordinates.
		/// </summary>
		public float Get(int x, int y)
		{
			return _loveGrid[x][y];
		}

		public void Set(int x, int y, float val)
		{
			if (x < 0 || y < 0 || x >= sizeX || y >= sizeY) return;

			_loveGrid[x][y] = val;
		}

		public void DrawGizmos(Vector3 offset)
		{
			if (_loveGrid == null) return;

			for (int x = 0; x < sizeX - 1; x++)
			{
				for (int y = 0; y < (sizeY - 1); y++)
				{
					float v1 = _loveGrid[x][y];
					float v2 = _loveGrid[x + 1][y];
					float v3 = _loveGrid[x][y + 1];

					// Scores are scaled down by ten to serve as gizmo heights, with lines to the
					// +x and +y neighbours.
					v1 /= 10;
					v2 /= 10;
					v3 /= 10;

					Gizmos.DrawLine(new Vector3(x, v1, y) + offset, new Vector3(x + 1, v2, y) + offset);
					Gizmos.DrawLine(new Vector3(x, v1, y) + offset, new Vector3(x, v3, y + 1) + offset);
				}
			}
		}

		public List<Int2> GetTiles(float frequency, int minTilesBetweenPoints)
		{
			// Example: frequency 0.5 with 4 regions per side gives ceil(0.5 * 16) = 8 points; a
			// count of 0 becomes 2.
			int points = Mathf.CeilToInt(frequency * World.RegionCount * World.RegionCount);
			if (points == 0) points = 2;
			return GetTiles(points, minTilesBetweenPoints);
		}

		public List<Int2> GetTiles(int amount, int minTilesBetweenPoints, int applyWeightToArea = -20)
		{
			List<Int2> points = new List<Int2>();

			float tempValue = 0;
			for (int i = 0; i < amount; i++)
			{
				Int2 pos = new Int2();
				float max = -9999f;
				for (int x = MinTileDistanceFromBorder; x < sizeX - MinTileDistanceFromBorder; x++)
				{
					for (int y = MinTileDistanceFromBorder; y < sizeY - MinTileDistanceFromBorder; y++)
					{
						tempValue = Get(x, y);
						// With >=, a tie goes to the last tile scanned, so the highest x and then
						// y wins. If the scan range is empty, pos stays (0,0) and is still added,
						// and a tile can be picked again if it remains the maximum.
						if (tempValue >= max)
						{
							max = tempValue;
							pos = new Int2(x, y);
						}
					}
				}

				points.Add(pos);

				// If minTilesBetweenPoints equals EffectRadius, the penalty is scaled by the
				// kernel rather than applied flat.
				SetGridNeighbors(pos.x, pos.y, applyWeightToArea, 1, minTilesBetweenPoints);
			}

			return points;
		}

		private void MakeLoveGrid(Func<int, int, float> valueEvaluator)
		{
			_loveGrid = new float[sizeX][];
			for (int i = 0; i < sizeX; i++) _loveGrid[i] = new float[sizeY];

			// Only interior tiles contribute values; border tiles receive only spillover from
			// their neighbours.
			for (int x = 1; x < sizeX - 1; x++)
			{
				for (int y = 1; y < sizeY - 1; y++)
				{
					SetGridNeighbors(x, y, valueEvaluator(x, y), 1f, EffectRadius);
				}
			}

// check the outermost tiles (which the loop above doesn't account for) and prevent them from ever spawning any mineral 
// veins.
			if (MinTileDistanceFromBorder > 0)
			{
				// Overwrites whatever the spread step left in the band: this loop covers the low
				// and high y edges, and the next covers the low and high x edges.
				for (int x = 0; x < sizeX; x++)
				{
					for (int y = 0; y < MinTileDistanceFromBorder; y++)
					{
						_loveGrid[x][y] = -15f;
						_loveGrid[x][sizeY - 1 - y] = -15f;
					}
				}
				for (int x = 0; x < sizeY; x++)
				{
					for (int y = 0; y < MinTileDistanceFromBorder; y++)
					{
						_loveGrid[y][x] = -15f;
						_loveGrid[sizeX - 1 - y][x] = -15f;
					}
				}
			}
		}

		public void SetGridNeighbors(int x, int y, float value, float weight, int radius)
		{
			// Offsets run from -radius to radius - 1, clipped at the edges; with x = 1, radius 3
			// and sizeX 10, offx runs from -1 to 2, covering tiles 0 to 3. That range also keeps
			// kernel indices within 0 to 2R - 1.
			for (int offx = (x - radius < 0 ? -x : -radius); offx < (x + radius >= sizeX ? sizeX - x : radius); offx++)
			{
				for (int offy = (y - radius < 0 ? -y : -radius); offy < (y + radius >= sizeY ? sizeY - y : radius); offy++)
				{
					if (radius != EffectRadius)
					{
						_loveGrid[x + offx][y + offy] += (value * weight);
					}
					else
					{
						_loveGrid[x + offx][y + offy] += (value * weight * _localSmoothGrid[EffectRadius + offx][EffectRadius + offy]);
					}
				}
			}
		}

		private void Smooth(float factor, int radius)
		{
			if (radius <= 0) return;
			// Keeping at least radius tiles from each edge keeps x ± radius inside the arrays.
			int MinTilesFromBorder = Mathf.Max(MinTileDistanceFromBorder, radius);

			for (int x = MinTilesFromBorder; x < sizeX - MinTilesFromBorder; x++)
			{
				for (int y = MinTilesFromBorder; y < sizeY - MinTilesFromBorder; y++)
				{
					float sum = 0;
					for (int i = -radius; i <= radius; i++)
					{
						for (int j = -radius; j <= radius; j++)
						{
							sum += _loveGrid[x + i][y + j];
						}
					}

					int count = radius * 2;
					// Sums (2r+1)^2 tiles, then divides by (2r)^2 and by factor; for r = 3 that is
					// 49 tiles over 36 * 3 = 108. Updates happen in place, so later tiles read
					// neighbours already smoothed in this pass.
					_loveGrid[x][y] = sum / (count * count) / factor;
				}
			}
		}
	}
}
