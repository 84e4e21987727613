/*
 * Edits loaded savegame data in place so that older saves match the current shapes of game types.
 * Saved members are keyed by the FieldInfo that GetField resolves from a type and a field name, so
 * the field helpers look up that key first and then read or replace the entry in serializedFields.
 * Entity components, tech tree unlock states and manager entries are edited the same way: they are
 * read from the save structures, rebuilt and assigned back. FilterSavegameCollection and
 * ClearSavegameCollection32 treat a FixedSerializationData's bytes as an Int32 count followed by
 * elements, while ClearSavegameCollection16 writes a 16-bit count instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ProjectAutomata
{
    public static class SavegameUpdaterUtility
    {
        #region Object fields
        /// <summary>
        /// Adds or overwrites the entry. It throws ArgumentException when TObject has no field of
        /// that name, so a misspelt name fails at once.
        /// </summary>
        public static void AddField<TObject>(ObjectSaveData data, string fieldName, object value)
        {
            var field = GetField<TObject>(fieldName);
            if(field == null) ThrowFieldExcepton<TObject>(fieldName);
            data.serializedFields[field] = value;
        }
        /// <summary>
        /// Returns false when the save had no entry for the field, but still throws when the type
        /// lacks the field.
        /// </summary>
        public static bool RemoveField<TObject>(ObjectSaveData data, string fieldName)
        {
            var field = GetField<TObject>(fieldName);
            if(field == null) ThrowFieldExcepton<TObject>(fieldName);
            return data.serializedFields.Remove(field);
        }
        /// <summary>
        /// Skips the existence check that AddField makes and writes under whatever key GetField
        /// returns.
        /// </summary>
        public static void SetField<TObject>(ObjectSaveData data, string fieldName, object value)
        {
            var field = GetField<TObject>(fieldName);
            data.serializedFields[field] = value;
        }
        /// <summary>
        /// Gives default(TValue) when the entry is missing or null, so a caller can't tell a stored
        /// default from an absent entry.
        /// </summary>
        public static TValue ReadField<TObject, TValue>(ObjectSaveData data, string fieldName)
        {
            TryReadField<TObject, TValue>(data, fieldName, out var value);
            return value;
        }
        /// <summary>
        /// Throws ArgumentException when the type lacks the field and returns false when there is
        /// no entry or it is null. An entry of another type throws InvalidCastException at the
        /// cast, for example a boxed int read as long.
        /// </summary>
        public static bool TryReadField<TObject, TValue>(ObjectSaveData data, string fieldName, out TValue value)
        {
            value = default;

            var field = GetField<TObject>(fieldName);
            if(field == null) ThrowFieldExcepton<TObject>(fieldName);

            if(!data.serializedFields.TryGetValue(field, out var val) || val == null)
                return false;

            value = (TValue)val;
            return true;
        }
        /// <summary>
        /// Converts the stored value under the same key. For example, a stored int 5 read as
        /// TOldValue int is written back as float 5 when TNewValue is float. A missing entry reads
        /// as default(TOldValue), and that converted default is written.
        /// </summary>
        public static TNewValue ChangeFieldType<TObject, TOldValue, TNewValue>(ObjectSaveData data, string fieldName)
        {
            var oldValue = ReadField<TObject, TOldValue>(data, fieldName);
            var newValue = (TNewValue)Convert.ChangeType(oldValue, typeof(TNewValue));
            AddField<TObject>(data, fieldName, newValue);
            return newValue;
        }
        #endregion
        #region Entity components
        /// <summary>
        /// Matches the exact type only, so a component of a derived type is not found.
        /// </summary>
        public static bool HasComponent(EntitySaveData entity, Type componentType)
        {
            return Array.Find(entity.components, component => component.objectType == componentType) != null;
        }
        /// <summary>
        /// Arrays have a fixed size, so the components are copied to a list, appended to and turned
        /// back into an array. The new component goes last, with a fresh Guid and no saved fields.
        /// </summary>
        public static EntityComponentSaveData AddComponent(EntitySaveData entity, Type componentType)
        {
            var componentData = new EntityComponentSaveData
            {
                guid = Guid.NewGuid(),
                objectType = componentType,
                serializedFields = new Dictionary<FieldInfo, object>()
            };

            var componentList = entity.components.ToList();
            componentList.Add(componentData);
            entity.components = componentList.ToArray();

            return componentData;
        }
        /// <summary>
        /// Removes only the first component of that exact type and returns it. It returns null and
        /// leaves the array unchanged when none matches.
        /// </summary>
        public static EntityComponentSaveData RemoveComponent(EntitySaveData entity, Type componentType)
        {
            var componentData = entity.components.FirstOrDefault(component => component.objectType == componentType);

            if(componentData != null)
            {
                var componentList = entity.components.ToList();
                componentList.Remove(componentData);
                entity.components = componentList.ToArray();
            }

            return componentData;
        }
        /// <summary>
        /// The replacement is appended at the end of the array, takes over the removed component's
        /// guid and gets a copy of each of its saved entries, with the keys unchanged.
        /// </summary>
        public static EntityComponentSaveData ReplaceComponent(EntitySaveData entity, Type toReplace, Type replaceWith)
        {
            var removed = RemoveComponent(entity, toReplace);
            var component = AddComponent(entity, replaceWith);

            component.guid = removed.guid;
            foreach(var kvp in removed.serializedFields)
                component.serializedFields[kvp.Key] = kvp.Value;

            return component;
        }
        public static void CleanUpComponents(EntitySaveData data)
        {
            // The remaining components keep their order.
            data.components = data.components.Where(x => x.objectType != null).ToArray();
        }
        #endregion
        #region Tech tree agent unlock state
        public static void RemoveUnlock(EntityComponentSaveData data, string unlockName)
        {
            // Unlock states are saved under TechTreeAgent's private _saveUnlockStates field, so
            // that field's FieldInfo is the key into serializedFields.
            var serializedLockStates = typeof(TechTreeAgent).GetField("_saveUnlockStates", BindingFlags.Instance | BindingFlags.NonPublic);
            var loadedLockStates = data.serializedFields[serializedLockStates];

            var lockList = ((Dictionary<SavegamePrefabIdentifier, bool>)loadedLockStates).ToList();
            // Name matching ignores case and removes every matching entry, not just the first.
            lockList.RemoveAll(kv => string.Compare(kv.Key.name, unlockName, StringComparison.OrdinalIgnoreCase) == 0);
            data.serializedFields[serializedLockStates] = lockList.ToDictionary(x => x.Key, x => x.Value);
        }

        public static void RenameUnlock(EntityComponentSaveData data, string oldName, string newName)
        {
            var serializedLockStates = typeof(TechTreeAgent).GetField("_saveUnlockStates", BindingFlags.Instance | BindingFlags.NonPublic);
            var loadedLockStates = data.serializedFields[serializedLockStates];

            var lockList = ((Dictionary<SavegamePrefabIdentifier, bool>)loadedLockStates).ToList();
            var oldState = lockList.FirstOrDefault(kv => string.Compare(kv.Key.name, oldName, StringComparison.OrdinalIgnoreCase) == 0);
            
            // FirstOrDefault on a list of pairs returns default(KeyValuePair), whose Key is null,
            // when no name matches, so nothing is changed.
            if(oldState.Key == null)
                return;

            lockList.RemoveAll(kv => string.Compare(kv.Key.name, oldName, StringComparison.OrdinalIgnoreCase) == 0);

            // If no TechTreeUnlock named newName exists, the old state is dropped instead of
            // renamed.
            if(GameData.instance.TryGetAsset(newName, out TechTreeUnlock unlock))
            {
                var newSavegamePrefabIdentifier = SavegamePrefabIdentifier.Create(unlock);
                var newState = new KeyValuePair<SavegamePrefabIdentifier, bool>(newSavegamePrefabIdentifier, oldState.Value);
                lockList.Add(newState);
            }
            
            data.serializedFields[serializedLockStates] = lockList.ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        public static void ClearResearchData(EntityComponentSaveData data)
        {
            // _research is a nested ObjectSaveData. Its queue and progress collections are each
            // replaced with an empty Int32-counted collection.
            var research = ReadField<TechTreeAgent, ObjectSaveData>(data, "_research");
            ClearSavegameCollection32<TechTreeAgentResearchState>(research, "_queue");
            ClearSavegameCollection32<TechTreeAgentResearchState>(research, "_researchProgress");
        }
        #endregion
        #region Serialized collection
        /// <summary>
        /// For example, bytes holding count 3 and elements A, B, C, with a filter that keeps A and
        /// C, become count 2, A, C. elementReader must consume exactly one element's bytes, and
        /// elementWriter must write what elementReader reads back, or later elements shift.
        /// </summary>
        public static void FilterSavegameCollection<TObject, TElement>(string fieldName, ObjectSaveData data, Func<BinaryReader, TElement> elementReader, Func<TElement, bool> elementFilter, Action<BinaryWriter, TElement> elementWriter)
        {
            var field = GetField<TObject>(fieldName);
            var binaryData = (ObjectSaveData.FixedSerializationData)data.serializedFields[field];
            var list = new List<TElement>();

            using(var ms = new MemoryStream(binaryData.data))
            using(var reader = new BinaryReader(ms))
            {
                var count = reader.ReadInt32();
                for(int i = 0; i < count; i++)
                {
                    var element = elementReader(reader);
                    if(elementFilter(element)) list.Add(element);
                }
            }

            // The collection is rewritten from scratch, and the new bytes are assigned to the data
            // of the fetched entry.
            using(var ms = new MemoryStream())
            using(var writer = new BinaryWriter(ms))
            {
                writer.Write(list.Count);
                foreach(var item in list)
                    elementWriter(writer, item);

                binaryData.data = ms.ToArray();
            }
        }
        /// <summary>
        /// Writes a ushort zero (two bytes) for collections whose count is stored in 16 bits, which
        /// discards the old elements.
        /// </summary>
        public static void ClearSavegameCollection16<TObject>(ObjectSaveData data, string fieldName)
        {
            var field = GetField<TObject>(fieldName);
            var binaryData = (ObjectSaveData.FixedSerializationData)data.serializedFields[field];

            using(var ms = new MemoryStream())
            using(var writer = new BinaryWriter(ms))
            {
                writer.Write((ushort)0);
                binaryData.data = ms.ToArray();
            }
        }
        #endregion
        #region Serialized collection reflection
        /// <summary>
        /// The callback gets a reader at the start of the stored bytes, so it must parse any count
        /// header itself.
        /// </summary>
        public static void ReadSavegameCollection<TObject, TCollection>(ObjectSaveData data, string fieldName, TCollection collection, Action<BinaryReader, TCollection> itemReader)
        {
            using(var ms = new MemoryStream(ReadField<TObject, ObjectSaveData.FixedSerializationData>(data, fieldName).data))
            using(var reader = new BinaryReader(ms))
                itemReader(reader, collection);
        }
        /// <summary>
        /// The callback writes the whole payload, count included, and its output replaces the old
        /// bytes.
        /// </summary>
        public static void WriteSavegameCollection<TObject, TCollection>(ObjectSaveData data, string fieldName, TCollection collection, Action<BinaryWriter, TCollection> itemWriter)
        {
            var binaryData = ReadField<TObject, ObjectSaveData.FixedSerializationData>(data, fieldName);

            using(var ms = new MemoryStream())
            using(var writer = new BinaryWriter(ms))
            {
                itemWriter(writer, collection);
                binaryData.data = ms.ToArray();
            }
        }
        /// <summary>
        /// Writes an Int32 zero (four bytes), which discards the old elements.
        /// </summary>
        public static void ClearSavegameCollection32<TObject>(ObjectSaveData data, string fieldName)
        {
            var field = GetField<TObject>(fieldName);
            var binaryData = (ObjectSaveData.FixedSerializationData)data.serializedFields[field];

            using(var ms = new MemoryStream())
            using(var writer = new BinaryWriter(ms))
            {
                writer.Write(0);
                binaryData.data = ms.ToArray();
            }
        }
        /// <summary>
        /// The callers that check the result treat null as a field missing on TObject.
        /// </summary>
        public static FieldInfo GetField<TObject>(string fieldName)
        {
            return ReflectionHelper.GetFieldInfoFast(typeof(TObject), fieldName);
        }
        private static void ThrowFieldExcepton<TObject>(string fieldName)
        {
            throw new ArgumentException("Field " + fieldName + " not found on type " + typeof(TObject).FullName + ".", nameof(fieldName));
        }

        #endregion
        #region Manager
        /// <summary>
        /// Builds a manager entry with no entities and empty serializedFields, which the callback
        /// may fill before the entry is stored. Any existing entry under typeof(T) is replaced.
        /// </summary>
        public static void AddManager<T>(Savegame savegame, Action<Dictionary<FieldInfo, object>> addSerializedFieldsCallback = null)
        {
            var manager = new ManagerSaveData();
            manager.objectType = typeof(T);
            manager.serializedFields = new Dictionary<FieldInfo, object>();
            manager.entities = new EntitySaveData[0];
            addSerializedFieldsCallback?.Invoke(manager.serializedFields);
            savegame.managerSaveData[typeof(T)] = manager;
        }
        /// <summary>
        /// Keeps an entity only when its constructorParams hold a SavegamePrefabIdentifier whose
        /// name is not listed. Matching is exact and case-sensitive, and entities without an
        /// identifier are removed too. For example, prefabs {"Farm"} removes entities named "Farm"
        /// and those with no identifier.
        /// </summary>
        public static void RemoveBuildings(ManagerSaveData buildingManagerData, params string[] prefabs)
        {
            buildingManagerData.entities = buildingManagerData.entities
                .Where(x =>
                {
                    var prefabIdentifier = x.constructorParams.OfType<SavegamePrefabIdentifier>().FirstOrDefault();
                    return prefabIdentifier != null && Array.IndexOf(prefabs, prefabIdentifier.name) < 0;
                })
                .ToArray();
        }
        /// <summary>
        /// Uses the same rule and adds each dropped entity to removedBuildings. Where is lazy, but
        /// ToArray runs it exactly once, so each entity is added only once.
        /// </summary>
        public static void RemoveBuildings(ManagerSaveData buildingManagerData, List<EntitySaveData> removedBuildings, params string[] prefabs)
        {
            buildingManagerData.entities = buildingManagerData.entities
                .Where(x =>
                {
                    var prefabIdentifier = x.constructorParams.OfType<SavegamePrefabIdentifier>().FirstOrDefault();
                    if(prefabIdentifier != null && Array.IndexOf(prefabs, prefabIdentifier.name) < 0)
                    {
                        return true;
                    }
                    else
                    {
                        removedBuildings.Add(x);
                        return false;
                    }
                })
                .ToArray();
        }
        public static void ClearManager(ManagerSaveData data)
        {
            // Only the entities are cleared; the manager's serializedFields stay as they are.
            data.entities = new EntitySaveData[0];
        }
        public static void ClearPooledManager<T>(ManagerSaveData data)
        {
            // Replaces the saved _savegameEntities and _savegameIds entries with empty lists; the
            // entities array is not touched.
            SetField<T>(data, "_savegameEntities", new List<ObjectSaveData>());
            SetField<T>(data, "_savegameIds", new List<ulong>());
        }
        #endregion
    }
}
