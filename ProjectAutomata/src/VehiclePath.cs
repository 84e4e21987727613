/*
 * Stores a polyline as points plus per-segment start and end distances, so a vehicle can be placed
 * by the distance it has travelled. By default the constructor reverses the input, then builds the
 * segments and the total length. GetPositionRotationAtPoint finds the segment that holds a
 * distance, starting from a hint the caller keeps. It interpolates the position and blends the
 * facing near joints. GetClosestPointOnPathToPoint maps a world position back to a distance along
 * the path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Path for a vehicle to follow.
	/// </summary>
	[SavegameSpecialSerialized]
	public class VehiclePath
	{
		[SavegameSpecialSerialized]
		public class PathSegment : ISavegameSerializable
		{
			[SavegameSerialized] public int index1;
			[SavegameSerialized] public int index2;
			[SavegameSerialized] public Vector3 direction;
			[SavegameSerialized] public float d1;
			[SavegameSerialized] public float d2;

			/// <returns>A normalized point in this path segment.</returns>
			public float GetNormalizedPoint01(float p) {
				// Fraction of the way through this segment; with d1 3 and d2 7, a p of 5 gives
				// 0.5. A zero-length segment gives 0/0, which is turned into 0.
				float result = (p - d1) / (d2 - d1);
				if (float.IsNaN(result)) { result = 0; }

				return result;
			}

			public void Deserialize(BinaryReader reader)
			{
				index1 = reader.ReadInt32();
				index2 = reader.ReadInt32();
				direction = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
				d1 = reader.ReadSingle();
				d2 = reader.ReadSingle();
			}
			public void Serialize(BinaryWriter writer)
			{
				writer.Write(index1);
				writer.Write(index2);
				writer.Write(direction.x);
				writer.Write(direction.y);
				writer.Write(direction.z);
				writer.Write(d1);
				writer.Write(d2);
			}
		}

		[SavegameSerialized]
		public List<Vector3> path;
		[SavegameSerialized]
		public PathSegment[] segments;
		[SavegameSerialized]
		public float length;

		public float GetClosestPointOnPathToPoint(Vector3 p)
		{
			float closestDist = float.MaxValue;
			// Stays float.MaxValue when there are no segments.
			float closestPoint = float.MaxValue;
			float dist = 0.0f;

			for (int i = 0; i < segments.Length; i++)
			{
				PathSegment segment = segments[i];
				Vector3 pos1 = path[segment.index1];
				Vector3 pos2 = path[segment.index2];
				Vector3 pos = GetClosestPointOnLineSegment(pos1, pos2, p);

				float distToSegment = Vector3.Distance(p, pos);
				// The comparison is strict, so on equal distances the earlier segment wins.
				if (closestDist > distToSegment)
				{
					closestDist = distToSegment;
					// Adds the distance from pos1 to the projected point, so with
					// a segment of length 10 and pos 3 from pos1 the result is dist+3.
					closestPoint = dist + (pos - pos1).magnitude;
				}

				// dist is the running path length to the next segment's start, which matches its
				// d1.
				dist += (pos2 - pos1).magnitude;
			}

			return closestPoint;
		}

		//https://forum.unity.com/threads/how-do-i-find-closest-point-on-a-line.340058/
		private static Vector3 GetClosestPointOnLineSegment(Vector3 A, Vector3 B, Vector3 P)
		{
			Vector3 AP = P - A;       //Vector from A to P   
			Vector3 AB = B - A;       //Vector from A to B  

			float magnitudeAB = AB.sqrMagnitude;     //Magnitude of AB vector (it's length squared)     
			float ABAPproduct = Vector3.Dot(AP, AB);    //The DOT product of a_to_p and a_to_b     
			// Projection parameter t = dot(AP,AB)/|AB|^2, clamped to the endpoints; for A (0,0,0),
			// B (10,0,0) and P (3,5,0), t is 0.3 and the result is (3,0,0).
			float distance = ABAPproduct / magnitudeAB; //The normalized "distance" from a to your closest point  

			if (distance < 0)     //Check if P projection is over vectorAB     
			{
				return A;
			}
			else if (distance > 1)
			{
				return B;
			}
			else
			{
				return A + AB * distance;
			}
		}

		public VehiclePath() { }

		public VehiclePath(IEnumerable<Vector3> path, bool isReversed = true)
		{
			IEnumerable<Vector3> pathReversed = path;
			// Reversed by default, so the path runs from the last given point to the first.
			if (isReversed)
				pathReversed = pathReversed.Reverse();

			this.path = pathReversed.ToList();

			List<PathSegment> segments = ListPool<PathSegment>.Get();
			float d1 = 0.0f;

			for (int i = 0; i < this.path.Count - 1; i++)
			{
				// Distances are cumulative: points (0,0,0), (3,0,0), (3,4,0) give segments 0..3
				// and 3..7 and a length of 7.
				PathSegment seg = new PathSegment()
				{
					index1 = i,
					index2 = i + 1,
					d1 = d1,
					d2 = d1 + (this.path[i] - this.path[i + 1]).magnitude
				};
				seg.direction = (this.path[seg.index2] - this.path[seg.index1]).normalized;

				segments.Add(seg);

				d1 = seg.d2;
			}

			this.segments = segments.ToArray();
			this.length = d1;

			ListPool<PathSegment>.Return(segments);
		}

		private int FindSegmentContainingPoint(float p, int searchHint)
		{
			if (segments == null || segments.Length == 0)
				return -1;

			// A hint outside the range falls back to segment 0.
			if (searchHint < 0 || searchHint >= segments.Length)
				searchHint = 0;

			var segment = segments[searchHint];
			if (segment.d1 <= p && segment.d2 >= p)
				return searchHint;

			// Scans one way from the hint toward p, so a hint near the last result makes
			// sequential lookups short; -1 means p lies outside 0..length.
			int step = p > segment.d2 ? 1 : -1;
			int i = searchHint + step;
			int iterations = segments.Length;
			while (i >= 0 && i < iterations)
			{
				segment = segments[i];
				if (segment.d1 <= p && segment.d2 >= p)
				{
					return i;
				}
				i += step;
			}

			return -1;
		}

		public Vector3 GetPositionAtPoint(float p, ref int segmentSearchIndexHint)
		{
			GetPositionRotationAtPoint(p, out Vector3 position, out _, ref segmentSearchIndexHint);
			return position;
		}

		public bool GetPositionRotationAtPoint(float p, out Vector3 position, out Quaternion rotation, ref int segmentSearchIndexHint)
		{
			int index = FindSegmentContainingPoint(p, segmentSearchIndexHint);
			if (index == -1)
			{
				position = Vector3.zero;
				rotation = Quaternion.identity;
				return false;
			}

			// Writes the found segment back so the caller's next lookup starts there.
			segmentSearchIndexHint = index;
			float pointOnCurve = segments[index].GetNormalizedPoint01(p);

			// End segments lack a neighbour on one side, so they simply face along their own
			// direction.
			if (index == 0 || index == segments.Length - 1)
			{
				rotation = Quaternion.LookRotation(segments[index].direction);
			}
			else
			{
				Vector3 previousDirection = segments[index - 1].direction;
				Vector3 currentDirection = segments[index].direction;
				Vector3 nextDirection = segments[index + 1].direction;

				// In the first and last 10% of an interior segment the facing blends toward the
				// neighbour. From both sides the Lerp weight is 0.5 at a joint, so the facing runs
				// from halfway between previous and current at 0 to current by 0.1, and from
				// current at 0.9 to halfway toward next at 1.
				if (pointOnCurve < 0.1f)
				{
					//Rotate in the segment before us
					rotation = Quaternion.LookRotation(Vector3.Lerp(previousDirection, currentDirection, 0.5f + FloatRemap.Remap(pointOnCurve, 0f, 0.1f, 0f, 0.5f)), Vector3.up);
				}
				else if (pointOnCurve > 0.9f)
				{
					//Rotate in our segment
					rotation = Quaternion.LookRotation(Vector3.Lerp(currentDirection, nextDirection, FloatRemap.Remap(pointOnCurve, 0.9f, 1f, 0f, 0.5f)), Vector3.up);
				}
				else
				{
					rotation = Quaternion.LookRotation(segments[index].direction);
				}
			}

			position = Vector3.Lerp(path[segments[index].index1], path[segments[index].index2], pointOnCurve);
			return true;
		}
	}
}
