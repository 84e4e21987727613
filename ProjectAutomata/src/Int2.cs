/*
 * Serializable pair of ints used as a 2D grid vector. It offers component-wise addition,
 * subtraction and integer scaling, a float length, and equality and hashing that all compare both
 * components.
 */
using System;
using UnityEngine;
using Random = System.Random;

namespace ProjectAutomata
{
	[Serializable]
	public struct Int2
	{
		/// <summary>
		/// A plain static field rather than readonly, so any assignment to it changes the value
		/// that every later user reads.
		/// </summary>
		public static Int2 zero = new Int2(0, 0);

		public int x;
		public int y;

		public static float Length(int x, int y)
		{
			// Converting to float before squaring keeps large components from overflowing int; for
			// example, Length(3, 4) gives 5.
			float a = x;
			float b = y;
			return Mathf.Sqrt(a * a + b * b);
		}

		public Int2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public void Set(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public float length => Length(x, y);

		public static Int2 operator +(Int2 l, Int2 r) => new Int2(l.x + r.x, l.y + r.y);
		public static Int2 operator -(Int2 l, Int2 r) => new Int2(l.x - r.x, l.y - r.y);
		public static Int2 operator *(int c, Int2 v) => new Int2(c * v.x, c * v.y);
		public static Int2 operator *(Int2 v, int c) => new Int2(c * v.x, c * v.y);

		public static bool operator ==(Int2 l, Int2 r) => l.x == r.x && l.y == r.y;
		public static bool operator !=(Int2 l, Int2 r) => l.x != r.x || l.y != r.y;

		public override string ToString() => "{ " + x + ", " + y + " }";

		public override int GetHashCode()
		{
			return Utils.CombineHashCodes(x.GetHashCode(), y.GetHashCode()); //Return a hashcode that combines the hashcodes of each axis
		}

		public override bool Equals(object obj)
		{
			// Null, or a boxed value of any other type, compares unequal.
			if (!(obj is Int2)) return false;
			Int2 int2 = (Int2)obj;
			return (x == int2.x) && (y == int2.y);
		}
	}
}
