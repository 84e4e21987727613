/*
 * Scene manager that adds its own PrefabPoolInstance in Awake and forwards every request, return
 * and reserve call to it; callers such as PrefabPoolReserver reach it through PrefabPool.instance.
 */
using UnityEngine;

namespace ProjectAutomata
{
	// Manager for multiple prefab pools.
	public class PrefabPool : ManagerBehaviour<PrefabPool>
	{
		private PrefabPoolInstance _pool;

		public PrefabPoolInstance pool => _pool;

		private void Awake()
		{
			_pool = base.gameObject.AddComponent<PrefabPoolInstance>();
		}

		public GameObject RequestInstance(GameObject prefab)
		{
			return _pool.RequestInstance(prefab);
		}

		public void ReturnInstance(GameObject instance)
		{
			_pool.ReturnInstance(instance);
		}

		public void ReturnInstance(GameObject instance, GameObject prefab)
		{
			_pool.ReturnInstance(instance, prefab);
		}

		public void KeepReserve(int count, GameObject prefab)
		{
			_pool.KeepReserve(count, prefab);
		}
	}
}
