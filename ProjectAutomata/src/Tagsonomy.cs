using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// A tag that can imply other tags, forming a graph that membership checks walk.
	/// </summary>
	[Serializable]
	public abstract class Tag<T> : ScriptableObject where T : Tag<T>
	{		
		[SerializeField]
		public T[] impliedTags;
		public bool onlyImplicit;

		public bool Implies(T tag)
		{
			return Tagsonomy<T>.Imply(impliedTags, tag);
		}
		
		/// <summary>
		/// Visit a tag and all tags it implies
		/// </summary>
		public void Visit(Action<T> action)
		{
			Visit((T)this, action);
		}

		/// <summary>
		/// Visits depth first with no visited set, so a tag reachable by two paths is visited
		/// twice, and a cycle in implied tags recurses without end.
		/// </summary>
		private void Visit(T tag, Action<T> action)
		{
			action.Invoke(tag);
			foreach (var t in tag.impliedTags)
			{
				Visit(t, action);
			}
		}

		public override string ToString()
		{
			return this.name;
		}
	}
	
	/// <summary>
	/// Tag utility structure
	/// </summary>
	public class Tagsonomy<T> where T : Tag<T>
	{
		protected T[] tags;
		
		public Tagsonomy(T[] tagArray)
		{
			tags = tagArray;
		}

		/// <summary>
		/// Check if a given array of tags implies (by themselves or by their implied tags) a given target tag.
		/// </summary>
		public bool HasTag(T tag)
		{
			return Imply(tags, tag);
		}

		/// <summary>
		/// Check if a given array of tags implies (by themselves or by their implied tags) a given target tag.
		/// </summary>
		public static bool Imply(IList<T> given, T target)
		{
			// A direct hit returns early, skipping the pooled list.
			if (given.Contains(target)) return true;
			
			// Copy given array into preAlloc list.
			var checklist = ListPool<T>.Get();
			// A copy is walked because the loop pops and pushes items, and the caller's list must
			// stay unchanged.
			for (var i = 0; i < given.Count; i++)
			{
				checklist.Add(given[i]);
			}

			// iterate list until empty; doing it as list allows to mutate it
			while (checklist.Count > 0)
			{
				// Pops from the end, giving a depth-first walk without shifting the list.
				var lastIdx = checklist.Count - 1;
				var currentTag = checklist[lastIdx];
				checklist.RemoveAt(lastIdx);

				// match!
				if (currentTag == target)
				{
					ListPool<T>.Return(checklist);
					return true;
				}

				// non-matching tags may still imply the target tag. push them too at the end of the checklist list
				foreach (var implied in currentTag.impliedTags)
				{
					checklist.Add(implied);
				}
			}

			// all tags checked and no match found, return false
			ListPool<T>.Return(checklist);
			return false;
		}

        /// <summary>
        /// Get a list of all implied tags for this tagsonomy.
        /// <param name="preAlloc">Preallocated list that should be filled with result. If null a new list will be allocated</param>
        /// </summary>
        public List<T> GetTags(List<T> preAlloc = null)
		{
			ListPool<T>.GetIfNull(ref preAlloc);
			
			var checklist = StackPool<T>.Get();
			var visited = HashSetPool<T>.Get();

			foreach (var t in tags)
			{
				checklist.Push(t);
			}

			while (checklist.Count > 0)
			{
				var t = checklist.Pop();

				if (visited.Add(t))
				{
					preAlloc.Add(t);
					foreach (var impliedTag in t.impliedTags)
					{
						checklist.Push(impliedTag);
					}
				}
			}

			StackPool<T>.Return(checklist);
			HashSetPool<T>.Return(visited);

			return preAlloc;
		}
	}
}
