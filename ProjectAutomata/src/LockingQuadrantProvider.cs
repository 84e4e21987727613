/*
 * Maps a world position to the quadrant flags of its tile by comparing its x and z against the
 * tile's coordinates.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	public class LockingQuadrantProvider
	{
		[Flags]
		public enum Quadrant : byte
		{
			None = 0,
			SouthWest = 1, // BIT 0
			SouthEast = 2, // BIT 1
			NorthWest = 4, // BIT 2
			NorthEast = 8  // BIT 3
		}

		public byte GetQuadrantsFlat(Vector3 pos)
		{
			var coords = Tile.GetCoordinates(pos);
			var posOffset = new Vector2(pos.x - coords.x, pos.z - coords.y);

			if(posOffset.x < 0 && posOffset.y > 0)
				return (byte) Quadrant.NorthWest;

			if(posOffset.x > 0 && posOffset.y > 0)
				return (byte) Quadrant.NorthEast;

			if(posOffset.x < 0 && posOffset.y < 0)
				return (byte) Quadrant.SouthWest;

			if(posOffset.x > 0 && posOffset.y < 0)
				return (byte) Quadrant.SouthEast;

			// A position exactly on one axis line returns both quadrants on that side, e.g. offset
			// (0, -0.3) gives SouthWest | SouthEast = 3.
			if(posOffset.x == 0 && posOffset.y < 0) // SOUTH
				return (byte) Quadrant.SouthWest | (byte) Quadrant.SouthEast;

			if(posOffset.x == 0 && posOffset.y > 0) // NORTH
				return (byte) Quadrant.NorthWest | (byte) Quadrant.NorthEast;

			if(posOffset.x < 0 && posOffset.y == 0) // WEST
				return (byte) Quadrant.SouthWest | (byte) Quadrant.NorthWest;

			if(posOffset.x > 0 && posOffset.y == 0) // EAST
				return (byte) Quadrant.SouthEast | (byte) Quadrant.NorthEast;

			// An offset of exactly (0, 0) falls through to here and gets no quadrant.
			return 0;
		}
	}
}
