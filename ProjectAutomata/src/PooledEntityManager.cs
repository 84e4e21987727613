/*
 * Base for managers that hand out pooled entities of type T and track which are live. Subclasses
 * supply how to create an entity and how to reset one on return; Awake builds the pool and a child
 * GameObject named for the entities. Live entities are copied into a list for the savegame, and
 * when the world is ready the pool is prewarmed in proportion to the live count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
	public abstract class PooledEntityManager<T> : ManagerBehaviour<PooledEntityManager<T>>, IWorldReadyListener {
		private const float PREWARM_PERCENTAGE = 0.3f;

		public string entitiesGameObjectName;
		public GameObject entitiesGameObject { get; private set; }
		private ObjectPool<T> pool;

		[SavegameEntityList]
		protected List<T> _savegameEntities;
		public HashSet<T> _entities = new HashSet<T>();

		protected abstract T PoolConstructor();
		protected abstract void PoolOnReturn(T entity);

		/// <summary>
		/// The pool exists only after Awake, so this cannot be called earlier.
		/// </summary>
		public T GetEntity() {
			T entity = pool.Get();
			RegisterEntity(entity);
			return entity;
		}

		public virtual void RegisterEntity(T entity) {
			_entities.Add(entity);
		}

		public virtual void ReturnEntity(T entity) {
			pool.Return(entity);
			_entities.Remove(entity);
		}

		protected virtual void Awake() {
			pool = new ObjectPool<T>(PoolConstructor, PoolOnReturn);
			if (string.IsNullOrEmpty(entitiesGameObjectName)) {
				// With T named Truck and no name set, the object is called TruckEntities.
				entitiesGameObjectName = typeof(T).Name + "Entities";
			}
			entitiesGameObject = new GameObject(entitiesGameObjectName);
			entitiesGameObject.transform.SetParent(transform, false);
		}

		public void OnSavegameSerialize() {
			_savegameEntities = new List<T>(_entities);
		}

		public virtual void OnWorldBecameReady(bool isLoadedFromSavegame) {
			// The cast truncates: 10 entities prewarm 3, while 3 entities give 0.9 and prewarm
			// none.
			var numberToPrewarm = (int) (_entities.Count * PREWARM_PERCENTAGE);
			Debug.Log($"{this} has {_entities.Count} entities, prewarming with {numberToPrewarm}");
			pool.Prewarm(numberToPrewarm);
		}
	}
}
