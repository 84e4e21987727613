/*
 * Hands out handles to pooled entities and tracks each live entity in two dictionaries, id to
 * entity and entity to id. GetHandle takes an entity from the pool, registers it under an id made
 * by the subclass and wraps both in a handle. ReturnEntity undoes this: it sends the entity back
 * to the pool and drops both mappings. Subclasses supply construction, id creation, handle
 * creation and id extraction. For savegames, OnSavegameSerialize flattens the map into two
 * parallel lists, and AfterSavegameLoad rebuilds both dictionaries from them. Awake creates the
 * pool, so it must run before any handle is requested or returned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class AdvancedPooledEntityManager<THandle, TEntity> : ManagerBehaviour<AdvancedPooledEntityManager<THandle, TEntity>>, IWorldReadyListener
	{
		private const float PREWARM_PERCENTAGE = 0.3f;

		/// <summary>
		/// Must stay the exact inverse of _inverseLookup; RegisterEntity and ReturnEntity change
		/// both together.
		/// </summary>
		public Dictionary<ulong, TEntity> _entities = new Dictionary<ulong, TEntity>();

		public Dictionary<TEntity, ulong> _inverseLookup = new Dictionary<TEntity, ulong>();

		private ObjectPool<TEntity> pool;

		[SavegameSerialized]
		protected List<TEntity> _savegameEntities;

		[SavegameSerialized]
		protected List<ulong> _savegameIds;

		protected abstract TEntity PoolConstructor();

		protected abstract ulong CreateId(TEntity entity);

		protected abstract ulong GetEntityId(THandle handle);

		protected abstract THandle CreateHandle(TEntity entity, ulong id);

		protected abstract void PoolOnReturn(TEntity entity);

		public THandle GetHandle()
		{
			TEntity entity = pool.Get();
			// RegisterEntity uses Dictionary.Add, so a repeated id or an entity that is already
			// registered throws instead of overwriting.
			ulong id = RegisterEntity(entity);
			return CreateHandle(entity, id);
		}

		public THandle GetHandle(TEntity entity)
		{
			ulong value = 0uL;
			if (_inverseLookup.TryGetValue(entity, out value))
			{
				return CreateHandle(entity, value);
			}
			Debug.LogError("Trying to get handle for an entity that is not registered");
			// An unregistered entity yields the default handle, so callers get no usable handle.
			return default(THandle);
		}

		public bool HasEntity(THandle handle)
		{
			return _entities.ContainsKey(GetEntityId(handle));
		}

		public TEntity GetEntity(THandle handle)
		{
			TEntity value;
			if (!_entities.TryGetValue(GetEntityId(handle), out value))
			{
				Debug.LogError($"Error trying to get a non-existant entity from {this}");
			}
			// On a miss the logged error is followed by returning default(TEntity).
			return value;
		}

		public virtual void ReturnEntity(THandle handle)
		{
			ulong id = GetEntityId(handle);
			if (_entities.TryGetValue(id, out var value))
			{
				// Handles whose id is unknown, including ones already returned, are ignored, so
				// returning twice does not put an entity in the pool twice.
				pool.Return(value);
				_entities.Remove(id);
				_inverseLookup.Remove(value);
			}
		}

		protected ulong RegisterEntity(TEntity entity)
		{
			ulong id = CreateId(entity);
			_entities.Add(id, entity);
			_inverseLookup.Add(entity, id);
			return id;
		}

		protected virtual void Awake()
		{
			pool = new ObjectPool<TEntity>(PoolConstructor, PoolOnReturn, null);
		}

		public void OnSavegameSerialize()
		{
			// Keys and Values of an unmodified Dictionary enumerate in matching order, so index i
			// of both lists forms one id-entity pair.
			_savegameEntities = _entities.Values.ToList();
			_savegameIds = _entities.Keys.ToList();
		}

		public virtual void AfterSavegameLoad()
		{
			if (_savegameIds.Count != _savegameEntities.Count)
			{
				Debug.LogError("Savegame entities and ids have different lengths, something has gone wrong with saving/loading");
			}
			// On a length mismatch, only the shorter list's count of pairs is restored and the
			// extra entries are dropped.
			int pairCount = Mathf.Min(_savegameIds.Count, _savegameEntities.Count);
			for (int i = 0; i < pairCount; i++)
			{
				// Add throws if an id or entity is already present, so the dictionaries must not
				// hold these entries when loading.
				_entities.Add(_savegameIds[i], _savegameEntities[i]);
				_inverseLookup.Add(_savegameEntities[i], _savegameIds[i]);
			}
			_savegameEntities.Clear();
			_savegameIds.Clear();
		}

		public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
		}
	}
}
