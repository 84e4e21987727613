/*
 * Base class for versioned updaters. It walks a savegame's world and camera data, then each
 * manager, each manager's entities and each entity's components. At every manager, entity and
 * component it calls the delegate a subclass registered for that object's exact saved type.
 * Subclasses register with AddUpdater before calling base.UpdateSavegame, and the registrations
 * stay in the instance's map for later calls.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Excluded from the reflection scan, so only its subclasses are loaded as updaters.
    /// </summary>
    [IgnoreSavegameUpdater]
    public class SavegameUpdater : ISavegameUpdater
    {
        protected delegate void UpdateObjectDelegate<in TData>(TData data);

        /// <summary>
        /// The values are UpdateObjectDelegate instances with differing TData, so they are stored
        /// as object and cast back in InvokeUpdater.
        /// </summary>
        private Dictionary<Type, object> _updaterMap = new Dictionary<Type, object>();

        public virtual void UpdateSavegame(Savegame savegame)
        {
            UpdateWorldData(savegame.worldData);
            UpdateCameraData(savegame.cameraData);

            foreach (var manager in savegame.managerSaveData.Values)
            {
                UpdateManagerData(manager);
            }
        }

        public virtual void OnWorldReady() { }

        protected virtual void UpdateWorldData(SavegameWorldData worldData) { }
        protected virtual void UpdateCameraData(SavegameCameraData cameraData) { }

        /// <summary>
        /// The manager's own delegate runs before any of its entities are visited, and the same
        /// holds for an entity and its components. A parent's update can therefore change what the
        /// children's updaters see.
        /// </summary>
        protected virtual void UpdateManagerData(ManagerSaveData managerData)
        {
            InvokeUpdater(managerData);

            foreach (var entityData in managerData.entities)
            {
                UpdateEntityData(entityData);
            }
        }

        protected virtual void UpdateEntityData(EntitySaveData entityData)
        {
            InvokeUpdater(entityData);

            foreach (var componentData in entityData.components)
            {
                UpdateComponentData(componentData);
            }
        }

        protected virtual void UpdateComponentData(EntityComponentSaveData componentData)
        {
            InvokeUpdater(componentData);
        }

        protected void AddUpdater(Type manager, UpdateObjectDelegate<ManagerSaveData> updater)
        {
            AddUpdaterInternal(manager, updater);
        }

        protected void AddUpdater(Type entity, UpdateObjectDelegate<EntitySaveData> updater)
        {
            AddUpdaterInternal(entity, updater);
        }

        protected void AddUpdater(Type component, UpdateObjectDelegate<EntityComponentSaveData> updater)
        {
            AddUpdaterInternal(component, updater);
        }

        private void AddUpdaterInternal<TData>(Type type, UpdateObjectDelegate<TData> updater)
        {
            // Each type has one delegate, and registering the same type again replaces the earlier
            // delegate.
            _updaterMap[type] = updater;
        }

        private void InvokeUpdater<TData>(TData data) where TData : ObjectSaveData
        {
            object updater;
            // The key is the exact saved objectType, so a delegate registered for a base class
            // does not fire for its subclasses.
            if (_updaterMap.TryGetValue(data.objectType, out updater))
            {
                ((UpdateObjectDelegate<TData>)updater).Invoke(data);
            }
        }
    }
}
