/*
 * Pools GameObjects per prefab. Each prefab keys a stack of idle instances and a count of
 * instances handed out, and an instance-ID map records which prefab made each object.
 * RequestInstance pops an idle instance or instantiates one under this transform. ReturnInstance
 * reparents the object, pushes it back and sends it OnReturnedToPool, while KeepReserve creates
 * idle instances ahead of time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class PrefabPoolInstance : MonoBehaviour
	{
		private class Pool
		{
			public Stack<GameObject> stack;

			/// <summary>
			/// Instances handed out and not yet returned; every return decrements it, including
			/// returns of objects that were never requested here.
			/// </summary>
			public int nonReturnedCount;

			public Pool()
			{
				stack = new Stack<GameObject>();
				nonReturnedCount = 0;
			}
		}

		private Dictionary<GameObject, Pool> pools = new Dictionary<GameObject, Pool>();

		private Dictionary<int, GameObject> instancePrefabMapping = new Dictionary<int, GameObject>();

		public bool forceDisable = false;

		public bool forceEnable = false;

		public GameObject RequestInstance(GameObject prefab)
		{
			Pool pool = GetPool(prefab);
			GameObject gameObject;
			if (pool.stack.Count > 0)
			{
				gameObject = pool.stack.Pop();
			}
			else
			{
				gameObject = Object.Instantiate<GameObject>(prefab, base.transform);
				instancePrefabMapping.Add(gameObject.GetInstanceID(), prefab);
			}
			// forceEnable always activates the instance; otherwise it is activated only when it is
			// inactive and the prefab asset is active.
			if (forceEnable || (!gameObject.activeSelf && prefab.activeSelf))
			{
				gameObject.SetActive(value: true);
			}
			pool.nonReturnedCount++;
			return gameObject;
		}

		public void ReturnInstance(GameObject instance)
		{
			// Only objects created by this pool, or registered through the two-argument overload,
			// are recognized.
			if (!instancePrefabMapping.TryGetValue(instance.GetInstanceID(), out GameObject value))
			{
				Debug.LogError("Tried to return unrecognized gameobject to prefab pool!");
				return;
			}
			Pool pool = GetPool(value);
			instance.transform.SetParent(base.transform, worldPositionStays: false);
			pool.nonReturnedCount--;
			pool.stack.Push(instance);
			instance.SendMessage("OnReturnedToPool", SendMessageOptions.DontRequireReceiver);
			if (forceDisable)
			{
				instance.SetActive(value: false);
			}
		}

		public void ReturnInstance(GameObject instance, GameObject prefab)
		{
			// Registers or overwrites the prefab for this instance, so objects made elsewhere can
			// join the pool and later be returned with the one-argument overload.
			instancePrefabMapping[instance.GetInstanceID()] = prefab;
			Pool pool = GetPool(prefab);
			instance.transform.SetParent(base.transform, worldPositionStays: false);
			pool.nonReturnedCount--;
			pool.stack.Push(instance);
			instance.SendMessage("OnReturnedToPool", SendMessageOptions.DontRequireReceiver);
			if (forceDisable)
			{
				instance.SetActive(value: false);
			}
		}

		public void KeepReserve(int count, GameObject prefab)
		{
			Pool pool = GetPool(prefab);
			// Counts handed-out instances too: with 3 out and 1 idle, KeepReserve(5, p) creates
			// one more.
			while (pool.stack.Count + pool.nonReturnedCount < count)
			{
				GameObject gameObject = Object.Instantiate(prefab, base.transform);
				instancePrefabMapping.Add(gameObject.GetInstanceID(), prefab);
				if (forceDisable)
				{
					gameObject.SetActive(value: false);
				}
				gameObject.SendMessage("OnReturnedToPool", SendMessageOptions.DontRequireReceiver);
				pool.stack.Push(gameObject);
			}
		}

		private Pool GetPool(GameObject prefab)
		{
			if (!pools.TryGetValue(prefab, out Pool value))
			{
				value = new Pool();
				pools.Add(prefab, value);
			}
			return value;
		}
	}
}
