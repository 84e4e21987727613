using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Index-based helpers that decode a row-major world index (x + y * worldSize) into x and y
	/// before calling the collection.
	/// </summary>
	public static class SpatialCollectionExt
	{
		public static bool SearchObjects<T>(this ISpatialCollection2D<T> collection, int index, float radius, List<T> result, Func<T, bool> filter = null, int maxAmount = -1)
		{
			int x = index % collection.worldSize;
			// Integer division already truncates, so the floor has no effect for non-negative
			// indices.
			int y = Mathf.FloorToInt(index / collection.worldSize);

			return collection.SearchObjects(x, y, radius, result, filter, maxAmount);
		}

		public static T Get<T>(this ISpatialCollection2D<T> collection, int index, List<T> result = null)
		{
			int x = index % collection.worldSize;
			int y = Mathf.FloorToInt(index / collection.worldSize);

			return collection.Get(x, y, result);
		}

		/// <summary>
		/// Determines whether there is an object at the specefied index.
		/// </summary>
		/// <param name="index">Index in the world.</param>
		/// <returns>True if there is an object at the index.</returns>
		public static bool Any<T>(this ISpatialCollection2D<T> collection, int index)
		{
			int x = index % collection.worldSize;
			int y = Mathf.FloorToInt(index / collection.worldSize);

			// This compares with null, so for value types a default entry never counts as empty.
			// Use it with reference types.
			return collection.Get(x, y) != null;
		}

		/// <summary>
		/// Determines whether there is an object at the specefied position.
		/// </summary>
		/// <param name="x">X position in the world.</param>
		/// <param name="y">Y position in the world.</param>
		/// <returns>True if there is an object at the position.</returns>
		public static bool Any<T>(this ISpatialCollection2D<T> collection, int x, int y)
		{
			return collection.Get(x, y) != null;
		}

		public static bool Any<T>(this ISpatialCollection2D<T> collection, int posX, int posY, float radius, Func<T, bool> filter)
		{
			// Passing a null result list makes SearchObjects stop at the first match, so this only
			// answers whether any object matches.
			return collection.SearchObjects(posX, posY, radius, null, filter);
		}

		/// <summary>
		/// Determines whether there is an object at the specified index within the given radius.
		/// </summary>
		/// <param name="index">Index in the world.</param>
		/// <param name="radius">Search radius to use.</param>
		/// <param name="filter">Filter to use.</param>
		/// <returns>True if there is an object at the position within the given radius.</returns>
		public static bool Any<T>(this ISpatialCollection2D<T> collection, int index, float radius, Func<T, bool> filter)
		{
			int x = index % collection.worldSize;
			int y = Mathf.FloorToInt(index / collection.worldSize);

			return collection.Any(x, y, radius, filter);
		}
	}
}
