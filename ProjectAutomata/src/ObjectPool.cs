/*
 * A stack-based pool. Get pops a stored object or builds one with the constructor delegate, and
 * Return pushes an object back. Optional callbacks run on each hand-out and each return. One lock
 * guards the stack and both callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class ObjectPool<T>
	{
		public delegate T Constructor();

		public delegate void OnGet(T obj, bool newObject);
		public delegate void OnReturn(T obj);

		Stack<T> pool;
		Constructor constructor;
		OnReturn onReturn;
		OnGet onGet;
		object lockObject = new object();
		
		public ObjectPool(Constructor constructor, OnReturn onReturn = null, OnGet onGet = null)
		{
			this.constructor = constructor;
			this.onReturn = onReturn;
			this.onGet = onGet;

			this.pool = new Stack<T>();
		}

		public T Get()
		{
			T obj;
			lock (lockObject)
			{
				// newObject tells onGet whether the object was just built. For example, it is true
				// on the first Get from an empty pool.
				var newObject = pool.Count <= 0;
				if (newObject)
				{
					obj = constructor();
				}
				else
				{
					obj = pool.Pop();
				}

				if (onGet != null)
				{
					onGet(obj, newObject);
				}
			}

			return obj;
		}

		public void Return(List<T> lst)
		{
			for (int i = 0; i < lst.Count; i++)
				Return(lst[i]);
		}

		public void Return(T obj)
		{
			// Null is logged and dropped, so Return never pushes null.
			if (obj == null)
			{
				Debug.LogError("Tried to return null object into an object pool!");
				return;
			}

			lock (lockObject)
			{
				pool.Push(obj);

				if (onReturn != null)
				{
					onReturn(obj);
				}
			}
		}

		/// <summary>
		/// Prewarmed objects skip onReturn, and a later Get reports them to onGet with newObject
		/// false.
		/// </summary>
		public void Prewarm(int amount = 100)
		{
			lock (lockObject)
				for (int i = 0; i < amount; i++)
					pool.Push(constructor());
		}
	}
}
