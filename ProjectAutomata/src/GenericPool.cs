using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Initialize must run before Get or Return; objects come back out in FIFO order.
	/// </summary>
	public class GenericPool<T> where T : Component
	{
		protected Queue<T> pool;
		protected Func<T> createPoolObject;
		protected bool enabledInPool;
		
		public void Initialize(int amount, Func<T> createPoolObject, bool enabledInPool)	// need a custom initialize instead of c'tor because Component references dont like to be passed to the initialize during the initialization of said component
		{
			this.createPoolObject = createPoolObject;
			this.enabledInPool = enabledInPool;

			pool = new Queue<T>();
			
			for(int i = 0; i < amount; i++)
			{
				PoolObject();
			}
		}
		
		public T Get()
		{
			// An empty pool grows by one instead of failing.
			if(pool.Count == 0)
			{
				PoolObject();
			}

			T result = pool.Dequeue();

			if(!enabledInPool)
			{
				result.gameObject.SetActive(true);
			}

			return result;
		}

		public void Return(T obj)
		{
			if(!enabledInPool)
			{
				obj.gameObject.SetActive(false);
			}

			pool.Enqueue(obj);
		}

		/// <summary>
		/// Created objects keep the factory's active state; only Get and Return toggle it.
		/// </summary>
		protected void PoolObject()
		{
			pool.Enqueue(createPoolObject.Invoke());
		}
	}
}
