/*
 * Pools lists per element type. The generic ListPool<T> owns the shared ObjectPool and adds
 * helpers that fill a borrowed list from an array, a list, a ReadOnlyList or any sequence. The
 * non-generic ListPool forwards to it, so the element type can be inferred from the arguments.
 */
using System.Collections.Generic;
namespace ProjectAutomata
{
	public static class ListPool
	{
		public static List<T> GetIfNull<T>(ref List<T> lst)
		{
			// Stores the borrowed list through the ref and also returns it, so the call can be
			// used inline; an existing list comes back unchanged.
			return lst ?? (lst = ListPool<T>.Get());
		}

		public static List<T> Get<T>()
		{
			return ListPool<T>.Get();
		}

		public static void Return<T>(List<T> list)
		{
			ListPool<T>.Return(list);
		}
	}

	public static class ListPool<T>
	{
		private static ObjectPool<List<T>> pool = new ObjectPool<List<T>>(() => new List<T>(), lst => lst.Clear());

		/// <summary>
		/// Copies elements in index order into a freshly borrowed list, which starts empty because
		/// Return clears lists; the source is only read.
		/// </summary>
		public static List<T> Get(T[] content)
		{
			var l = Get();
			for (int i = 0; i < content.Length; i++)
			{
				l.Add(content[i]);
			}

			return l;
		}

		public static List<T> Get(List<T> content)
		{
			var l = Get();
			for (int i = 0; i < content.Count; i++)
			{
				l.Add(content[i]);
			}

			return l;
		}

		public static List<T> Get(ReadOnlyList<T> content)
		{
			var l = Get();
			for (int i = 0; i < content.count; i++)
			{
				l.Add(content[i]);
			}

			return l;
		}

		public static List<T> Get()
		{
			return pool.Get();
		}

		public static void Return(List<T> obj)
		{
			pool.Return(obj);
		}

		public static void GetIfNull(ref List<T> lst)
		{
			if (lst == null)
				lst = Get();
		}

		/// <summary>
		/// Copies in enumeration order, and the caller owns the result until passing it to Return.
		/// </summary>
		public static List<T> ToPooledList(IEnumerable<T> enumerable)
		{
			var lst = Get();
			foreach(var ele in enumerable)
				lst.Add(ele);
			return lst;
		}
	}

}
