using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Optimized 2D collection that stores objects in a grid. 
	/// </summary>
	/// <typeparam name="T">The type of objects that are stored.</typeparam>
	public class GridCollection2D<T> : ISpatialCollection2D<T>
	{
		private Func<T, Int2>		positionGetter;						// Function that can be queried to get the position of the given object.
		private List<T>[] 			buckets;							// Cells of the grid with an actual list of objects.
		private Rectangle[] 		cells;								// Bounds of the cells.
		private List<Int2>[]		objectPositions;					// Each object has a position, seperate lists to avoid much virtual function calls.
		private int 				bucketSize;							// Size of a single bucket.
		private int					bucketCount;						// Amount of buckets per axis.

		private int					worldSize;

		int ISpatialCollection2D<T>.worldSize => worldSize;

		public GridCollection2D(Func<T, Int2> positionGetter, int worldSize, int bucketSize)
		{
			this.positionGetter = positionGetter;
			this.bucketSize = bucketSize;
			// The count is rounded up so the last row and column of buckets cover any remainder,
			// e.g. worldSize 100 and bucketSize 32 give 4 buckets per axis.
			bucketCount = Mathf.CeilToInt((float)worldSize / (float)bucketSize);
			this.worldSize = worldSize;

			// Buckets are stored row by row in a flat array, so the index of bucket (x, y) is x +
			// y * bucketCount.
			int bucketsSqrd = bucketCount * bucketCount;
			buckets = new List<T>[bucketsSqrd];
			cells = new Rectangle[bucketsSqrd];
			objectPositions = new List<Int2>[bucketsSqrd];

			// Initialize buckets and cells.
			for (int i = 0; i < buckets.Length; i++)
			{
				// Each bucket has a parallel list of positions, and the two lists must always be
				// added to and removed from at the same index.
				buckets[i] = new List<T>();
				objectPositions[i] = new List<Int2>();
			}
			for (int x = 0; x < bucketCount; x++)
				for (int y = 0; y < bucketCount; y++)
					cells[x + y * bucketCount] = new Rectangle(x * bucketSize, y * bucketSize, bucketSize, bucketSize);
		}

		public void Insert(T obj)
		{
			// The position is read once at insert time and cached, so an object that moves must be
			// removed before it moves and inserted again after.
			Int2 pos = positionGetter(obj);
			int cellIndex = WorldPositionToCellIndex(pos.x, pos.y);
			buckets[cellIndex].Add(obj);
			objectPositions[cellIndex].Add(pos);
		}

		/// <summary>
		/// Retrieves indices of buckets that contain an object that is in the given radius.
		/// </summary>
		private void GetAffectedBuckets(int posX, int posY, float radius, List<int> buckets)
		{
			// One extra bucket is added on each side, so an object near a bucket edge is still
			// found. For example, radius 10 with bucketSize 32 scans 2 buckets on each side of the
			// centre bucket, a 4 by 4 block.
			int sizeInBuckets = Mathf.CeilToInt(radius / (float)bucketSize) + 1;
			int startX, startY;
			WorldPositionToCellPosition(posX, posY, out startX, out startY);
			int endX = startX + sizeInBuckets;
			int endY = startY + sizeInBuckets;

			// The loop runs from start - size up to start + size - 1, so the block is one bucket
			// shorter on the high side than on the low side.
			for (int x = startX - sizeInBuckets; x < endX; x++)
			{
				for (int y = startY - sizeInBuckets; y < endY; y++)
				{
					// Buckets outside the grid are skipped, so searches near the map edge only
					// visit buckets that exist.
					if (x < 0 || x >= bucketCount || y < 0 || y >= bucketCount)
						continue;	// Out of bounds.

					int index = x + y * bucketCount;
					buckets.Add(index);
				}
			}
		}

		/// <summary>
		/// Searches the data structure for objects.
		/// </summary>
		/// <param name="posX">X position in the search radius.</param>
		/// <param name="posY">Y position in the search radius.</param>
		/// <param name="radius">Size of the search radius.</param>
		/// <param name="result">List to write all results to. If this parameter is null, the search will stop at the first object discovered.</param>
		/// <param name="filter">Filter that may decide if an object should be included in the results.</param>
		/// <param name="maxAmount">The maximum amount of objects to write in the result. -1 = all objects.</param>
		/// <returns>True if one or more objects were found, and false if no results were found.</returns>
		public bool SearchObjects(int posX, int posY, float radius, List<T> result, Func<T, bool> filter = null, int maxAmount = -1)
		{
			// The pooled list must go back to the pool on every exit path, including both early
			// returns below.
			List<int> buckets = ListPool<int>.Get();
			GetAffectedBuckets(posX, posY, radius, buckets);

			bool noFilter = filter == null;	
			bool stopAtFirst = result == null;
			bool limitAmount = maxAmount != -1;

			for (int i = 0; i < buckets.Count; i++)
			{
				int bucketIndex = buckets[i];
				List<T> bucket = this.buckets[bucketIndex];
				List<Int2> bucketPositions = objectPositions[bucketIndex];

				// Distances are compared squared, so no square root is taken for each object.
				float radiusSqrd = radius * radius;
				for (int j = 0; j < bucket.Count; j++)
				{
					Int2 objPos = bucketPositions[j];
					if (Tile.DistanceSq(posX, posY, objPos.x, objPos.y) <= radiusSqrd)
					{
						// In radius.
						T obj = bucket[j];
						if (noFilter || filter(obj))
						{
							// Passes filter.
							if (stopAtFirst)
							{
								// No list given, return instantly.
								ListPool<int>.Return(buckets);
								return true;
							}

							result.Add(obj);
							if (limitAmount && result.Count >= maxAmount)
							{
								// We have limited the amount of objects and enough objects have been found.
								ListPool<int>.Return(buckets);
								return true;
							}
						}
					}
				}
			}

			ListPool<int>.Return(buckets);
			// When no result list is given and nothing was found, this returns false. With a
			// result list, items already in the list before the call also count.
			return !stopAtFirst && result.Count > 0;
		}

		/// <summary>
		/// Removes the specified objects from the collection.
		/// </summary>
		public void Remove(T obj)
		{
			Int2 pos = positionGetter(obj);
			int cellIndex = WorldPositionToCellIndex(pos.x, pos.y);

			// The bucket is found from the object's current position, so the object is only found
			// if that position still matches the one used at insert.
			int objIndex = buckets[cellIndex].IndexOf(obj);
			if (objIndex == -1)
				return;

			buckets[cellIndex].RemoveAt(objIndex);
			// The position is removed at the same index as the object, which keeps the two lists
			// aligned.
			objectPositions[cellIndex].RemoveAt(objIndex);
		}

		/// <summary>
		/// Returns an object located at the given position.
		/// </summary>
		/// <param name="index">Index in the world.</param>
		/// <param name="result">List to write all results to. If this parameter is null, the search will stop at the first object discovered.</param>
		/// <returns>An object at the position or default if no object could be found.</returns>
		public T Get(int index, List<T> result = null)
		{
			// Index is row-major: index = x + y * worldSize, so with worldSize 256, index 515
			// becomes (3, 2).
			int x = index % worldSize;
			int y = Mathf.FloorToInt(index / worldSize);

			return Get(x, y, result);
		}

		/// <summary>
		/// Returns an object located at the given position.
		/// </summary>
		/// <param name="posX">X position in the world.</param>
		/// <param name="posY">Y position in the world.</param>
		/// <param name="result">List to write all results to. If this parameter is null, the search will stop at the first object discovered.</param>
		/// <returns>An object at the position or default if no object could be found.</returns>
		public T Get(int posX, int posY, List<T> result = null)
		{
			int cellIndex = WorldPositionToCellIndex(posX, posY);
			List<T> bucket = buckets[cellIndex];
			List<Int2> bucketPositions = objectPositions[cellIndex];

			for (int i = 0; i < bucket.Count; i++)
			{
				Int2 pos = bucketPositions[i];
				if (pos.x == posX && pos.y == posY)
				{
					T obj = buckets[cellIndex][i];
					if (result == null)
					{
						// No list given, return instantly.
						return obj;
					}

					result.Add(obj);
				}
			}

			// With a result list, every object on the exact tile is collected, and the first one
			// is returned.
			if (result != null && result.Count > 0)
				return result[0];

			return default(T);
		}

		/// <summary>
		/// Clears all objects from the collection.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < buckets.Length; i++)
			{
				buckets[i].Clear();
				objectPositions[i].Clear();
			}
		}

		private void WorldPositionToCellPosition(int x, int y, out int cX, out int cY)
		{
			// Floor division maps a world coordinate to its bucket, e.g. x 70 with bucketSize 32
			// gives bucket 2. Coordinates outside 0..worldSize-1 give an index outside the array.
			cX = Mathf.FloorToInt((float) x / bucketSize);
			cY = Mathf.FloorToInt((float) y / bucketSize);
		}

		private int WorldPositionToCellIndex(int x, int y)
		{
			int cX, cY;
			WorldPositionToCellPosition(x, y, out cX, out cY);
			return cX + cY * bucketCount;
		}

		private struct Rectangle
		{
			public int x, y, width, height;

			public Rectangle(int x, int y, int width, int height)
			{
				this.x = x;
				this.y = y;
				this.width = width;
				this.height = height;
			}
		}
	}
}
