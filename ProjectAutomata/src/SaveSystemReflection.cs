/*
 * Builds per-type savegame metadata once and caches it in static dictionaries.
 * InitializeReflectionData walks every type in every loaded assembly and passes each one to
 * InitializeReflectionDataForType. That method files the type as a manager, entity, entity
 * component or special-serialized type, with the first match in that order winning. It also
 * gathers the fields and methods the type's kind needs and looks up four optional callbacks by
 * name. Game data attributes are recorded separately from that chain. The manager, entity and
 * component getters start the scan lazily, but the game data, special-serialized and queue getters
 * need it to have run already.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Pairs a type with its optional callback methods. Each Invoke helper does nothing when the
	/// callback was not found.
	/// </summary>
	public class ReflectionInfo
	{
		public Type type;

		public MethodInfo OnSavegameSerialize;

		public MethodInfo OnSavegameDeserialize;

		public MethodInfo OnDeserializedEntities;

		public MethodInfo AfterSavegameLoad;

		/// <summary>
		/// Call this only after type is set. Type.GetMethod(string) matches public methods by name
		/// alone: it returns null when there is none and throws AmbiguousMatchException when the
		/// name is overloaded.
		/// </summary>
		public void ReflectMessages()
		{
			OnSavegameSerialize = type.GetMethod("OnSavegameSerialize");
			OnSavegameDeserialize = type.GetMethod("OnSavegameDeserialize");
			OnDeserializedEntities = type.GetMethod("OnDeserializedEntities");
			AfterSavegameLoad = type.GetMethod("AfterSavegameLoad");
		}

		public void InvokeOnSavegameSerialize(object obj)
		{
			// A null argument array means the callback must take no parameters.
			OnSavegameSerialize?.Invoke(obj, null);
		}

		public void InvokeOnSavegameDeserialize(object obj)
		{
			OnSavegameDeserialize?.Invoke(obj, null);
		}

		public void InvokeOnDeserializedEntities(object obj, object[] entities)
		{
			// The entities array is wrapped as the single argument, so the callback must declare
			// exactly one object[] parameter. Passing it unwrapped would spread its elements
			// across several parameters.
			OnDeserializedEntities?.Invoke(obj, new object[1] { entities });
		}

		public void InvokeAfterSavegameLoad(object obj)
		{
			AfterSavegameLoad?.Invoke(obj, null);
		}
	}

	public class GenericReflectionInfo<T> : ReflectionInfo where T : Attribute
	{
		/// <summary>
		/// The attribute instance found on the type during the scan.
		/// </summary>
		public T attribute;
	}

	public class ManagerReflectionInfo : GenericReflectionInfo<SavegameManagerObjectAttribute>
	{
		/// <summary>
		/// The field marked SavegameEntityList, or null if there is none. If several fields are
		/// marked, an error is logged and the last one in GetFields order is kept.
		/// </summary>
		public FieldInfo entityListField;

		public FieldInfo[] serializedFields;
	}

	public class SpecialSerializedReflectionInfo : GenericReflectionInfo<SavegameSpecialSerializedAttribute>
	{
		public FieldInfo[] serializedFields;
	}

	public class EntityReflectionInfo : GenericReflectionInfo<SavegameEntityObjectAttribute>
	{
		/// <summary>
		/// The field marked SavegameConstructorParams, chosen the same way as the manager's entity
		/// list field: null if missing, last one kept on duplicates.
		/// </summary>
		public FieldInfo constructorParamsField;

		public FieldInfo[] serializedFields;

		/// <summary>
		/// The static method marked SavegameEntityConstructor, chosen by the base-most tie-break in
		/// InitializeReflectionDataForType.
		/// </summary>
		public MethodInfo constructor;
	}

	public class EntityComponentReflectionInfo : GenericReflectionInfo<SavegameEntityComponentAttribute>
	{
		public FieldInfo[] serializedFields;
	}

	public static class SaveSystemReflection
	{
		/// <summary>
		/// All the tables are keyed by the exact Type, so a lookup with a subclass or interface
		/// type does not find its base type's entry.
		/// </summary>
		private static Dictionary<Type, ManagerReflectionInfo> managerTypes;

		private static Dictionary<Type, EntityReflectionInfo> entityTypes;

		private static Dictionary<Type, EntityComponentReflectionInfo> entityComponentTypes;

		private static Dictionary<Type, SavegameGameDataObjectAttribute> gameDataTypes;

		private static Dictionary<Type, SpecialSerializedReflectionInfo> specialSerializedTypes;

		/// <summary>
		/// Filled only for manager types, from SavegameManagerObjectAttribute.queue.
		/// </summary>
		private static Dictionary<Type, int> typeQueues;

		/// <summary>
		/// Set only after a full scan completes.
		/// </summary>
		private static bool reflectionDataWasInitialized;

		public static ManagerReflectionInfo GetManagerReflectionInfo(Type t)
		{
			InitializeReflectionData();
			managerTypes.TryGetValue(t, out var value);
			return value;
		}

		public static EntityReflectionInfo GetEntityReflectionInfo(Type t)
		{
			InitializeReflectionData();
			entityTypes.TryGetValue(t, out var value);
			return value;
		}

		public static EntityComponentReflectionInfo GetEntityComponentReflectionInfo(Type t)
		{
			InitializeReflectionData();
			entityComponentTypes.TryGetValue(t, out var value);
			return value;
		}

		/// <summary>
		/// Does not start the scan. gameDataTypes stays null until InitializeReflectionData has
		/// run, so calling this first throws NullReferenceException.
		/// </summary>
		public static SavegameGameDataObjectAttribute GetGameDataAttribute(Type t)
		{
			if(!gameDataTypes.TryGetValue(t, out var value))
			{
				return null;
			}
			return value;
		}

		/// <summary>
		/// Same precondition as GetGameDataAttribute: the scan must already have run.
		/// </summary>
		public static SpecialSerializedReflectionInfo GetSpecialSerializedReflectionInfo(Type t)
		{
			if(!specialSerializedTypes.TryGetValue(t, out var value))
			{
				return null;
			}
			return value;
		}

		/// <summary>
		/// InitializeReflectionDataForType files each type in at most one of these three tables, so
		/// at most one lookup succeeds. Special-serialized types are never returned from here.
		/// </summary>
		public static ReflectionInfo GetReflectionInfo(Type t)
		{
			InitializeReflectionData();
			ManagerReflectionInfo managerReflectionInfo = GetManagerReflectionInfo(t);
			EntityReflectionInfo entityReflectionInfo = GetEntityReflectionInfo(t);
			EntityComponentReflectionInfo entityComponentReflectionInfo = GetEntityComponentReflectionInfo(t);
			if(managerReflectionInfo != null)
			{
				return managerReflectionInfo;
			}
			if(entityReflectionInfo != null)
			{
				return entityReflectionInfo;
			}
			if(entityComponentReflectionInfo != null)
			{
				return entityComponentReflectionInfo;
			}
			return null;
		}

		/// <summary>
		/// Reads typeQueues without starting the scan, so initialization must have happened first.
		/// </summary>
		public static int GetTypeQueue(Type type)
		{
			int value = 100;
			typeQueues.TryGetValue(type, out value);
			return value;
		}

		/// <summary>
		/// The branches are exclusive and tested in order: manager, entity, entity component,
		/// special-serialized. A type carrying both the manager and entity attributes is registered
		/// only as a manager. Dictionary.Add throws if the same type is processed twice.
		/// </summary>
		public static void InitializeReflectionDataForType(Type type)
		{
			SavegameManagerObjectAttribute savegameManagerObjectAttribute = (SavegameManagerObjectAttribute)ReflectionHelper.GetAttribute(type, typeof(SavegameManagerObjectAttribute), true);
			if(savegameManagerObjectAttribute != null)
			{
				List<FieldInfo> serializedFields = new List<FieldInfo>();
				FieldInfo entityListField = null;
				// These flags return the type's own fields plus inherited non-private ones;
				// private fields declared in base classes are not included.
				FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				foreach(FieldInfo field in fields)
				{
					// Because of the else-if, a field marked both serialized and entity list
					// counts only as serialized.
					if(ReflectionHelper.HasAttribute(field, typeof(SavegameSerializedAttribute), true))
					{
						serializedFields.Add(field);
					}
					else if(ReflectionHelper.HasAttribute(field, typeof(SavegameEntityListAttribute), true))
					{
						if(entityListField != null)
						{
							Debug.LogError("Entity list field attribute used twice on " + type + " field " + field.Name);
						}
						entityListField = field;
					}
				}
				ManagerReflectionInfo managerReflectionInfo = new ManagerReflectionInfo
				{
					attribute = savegameManagerObjectAttribute,
					entityListField = entityListField,
					serializedFields = serializedFields.ToArray(),
					type = type
				};
				managerReflectionInfo.ReflectMessages();
				managerTypes.Add(type, managerReflectionInfo);
				// Every manager gets a queue entry, which is 100 unless the attribute sets another
				// value.
				typeQueues.Add(type, savegameManagerObjectAttribute.queue);
			}
			else if(ReflectionHelper.HasAttribute(type, typeof(SavegameEntityObjectAttribute), true))
			{
				List<FieldInfo> serializedFields = new List<FieldInfo>();
				FieldInfo constructorParamsField = null;
				MethodInfo constructor = null;
				// FlattenHierarchy only affects static members, so the instance fields found here
				// are the same set as in the other branches.
				FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
				foreach(FieldInfo field in fields)
				{
					if(ReflectionHelper.HasAttribute(field, typeof(SavegameSerializedAttribute), true))
					{
						serializedFields.Add(field);
					}
					else if(ReflectionHelper.HasAttribute(field, typeof(SavegameConstructorParamsAttribute), true))
					{
						if(constructorParamsField != null)
						{
							Debug.LogError("Constructor params field attribute used twice on " + type + " field " + field.Name);
						}
						constructorParamsField = field;
					}
				}
				MethodInfo[] staticMethodsRecursively = ReflectionHelper.GetStaticMethodsRecursively(type);
				foreach(MethodInfo method in staticMethodsRecursively)
				{
					if(ReflectionHelper.HasAttribute(method, typeof(SavegameEntityConstructorAttribute), true))
					{
						if(constructor != null)
						{
							Debug.Log("Constructor method attribute used twice on " + type + " method " + method.Name + " using the upper most in the inheritance tree!");
							// Replace the current pick only when the new method's declaring type
							// is a strict base of the current one's, so the base-most marked
							// method wins. For example, with Base.Make and Derived.Make, Base.Make
							// is kept whichever is found first. With two marked methods in the
							// same type, both checks see the same type, the condition fails, and
							// the first one found stays.
							if(constructor.DeclaringType.IsAssignableFrom(method.DeclaringType) && !method.DeclaringType.IsAssignableFrom(constructor.DeclaringType))
							{
								constructor = method;
							}
						}
						else
						{
							constructor = method;
						}
					}
				}
				// Interfaces are exempt from both checks. For other types, missing members are
				// only logged, and the entry is still registered with null values.
				if(!type.IsInterface && constructor == null)
				{
					Debug.LogError("No constructor method attribute on type " + type);
				}
				if(!type.IsInterface && constructorParamsField == null)
				{
					Debug.LogError("No constructor params field attribute on type " + type);
				}
				EntityReflectionInfo entityReflectionInfo = new EntityReflectionInfo
				{
					attribute = (SavegameEntityObjectAttribute)ReflectionHelper.GetAttribute(type, typeof(SavegameEntityObjectAttribute), true),
					serializedFields = serializedFields.ToArray(),
					type = type,
					constructor = constructor,
					constructorParamsField = constructorParamsField
				};
				entityReflectionInfo.ReflectMessages();
				entityTypes.Add(type, entityReflectionInfo);
			}
			else if(ReflectionHelper.HasAttribute(type, typeof(SavegameEntityComponentAttribute), true))
			{
				List<FieldInfo> serializedFields = new List<FieldInfo>();
				FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				foreach(FieldInfo field in fields)
				{
					if(ReflectionHelper.HasAttribute(field, typeof(SavegameSerializedAttribute), true))
					{
						serializedFields.Add(field);
					}
				}
				EntityComponentReflectionInfo entityComponentReflectionInfo = new EntityComponentReflectionInfo
				{
					attribute = (SavegameEntityComponentAttribute)ReflectionHelper.GetAttribute(type, typeof(SavegameEntityComponentAttribute), true),
					serializedFields = serializedFields.ToArray(),
					type = type
				};
				entityComponentReflectionInfo.ReflectMessages();
				entityComponentTypes.Add(type, entityComponentReflectionInfo);
			}
			else if(ReflectionHelper.HasAttribute(type, typeof(SavegameSpecialSerializedAttribute), true))
			{
				List<FieldInfo> serializedFields = new List<FieldInfo>();
				FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				foreach(FieldInfo field in fields)
				{
					if(ReflectionHelper.HasAttribute(field, typeof(SavegameSerializedAttribute), true))
					{
						serializedFields.Add(field);
					}
				}
				SpecialSerializedReflectionInfo specialSerializedReflectionInfo = new SpecialSerializedReflectionInfo
				{
					attribute = (SavegameSpecialSerializedAttribute)ReflectionHelper.GetAttribute(type, typeof(SavegameSpecialSerializedAttribute), true),
					serializedFields = serializedFields.ToArray(),
					type = type
				};
				specialSerializedReflectionInfo.ReflectMessages();
				specialSerializedTypes.Add(type, specialSerializedReflectionInfo);
			}
			// Sits outside the else-if chain, so a type in any table above, or in none, can also
			// be registered as game data.
			if(ReflectionHelper.HasAttribute(type, typeof(SavegameGameDataObjectAttribute), true))
			{
				gameDataTypes.Add(type, (SavegameGameDataObjectAttribute)ReflectionHelper.GetAttribute(type, typeof(SavegameGameDataObjectAttribute), true));
			}
		}

		public static void InitializeReflectionData()
		{
			if(reflectionDataWasInitialized)
			{
				return;
			}
			Debug.Log("Savegame system initializing reflection data...");
			System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();
			// The tables are recreated before scanning. If GetTypes throws partway (for example
			// ReflectionTypeLoadException), the flag stays false and the next call rebuilds from
			// empty tables.
			managerTypes = new Dictionary<Type, ManagerReflectionInfo>();
			entityTypes = new Dictionary<Type, EntityReflectionInfo>();
			entityComponentTypes = new Dictionary<Type, EntityComponentReflectionInfo>();
			typeQueues = new Dictionary<Type, int>();
			gameDataTypes = new Dictionary<Type, SavegameGameDataObjectAttribute>();
			specialSerializedTypes = new Dictionary<Type, SpecialSerializedReflectionInfo>();
			// ToArray loads every type from every assembly before any of them is processed.
			foreach(Type item in AppDomain.CurrentDomain.GetAssemblies().SelectMany((Assembly t) => t.GetTypes()).ToArray())
			{
				InitializeReflectionDataForType(item);
			}
			stopwatch.Stop();
			Debug.Log("Savegame system reflection data initialized! Time " + stopwatch.Elapsed.TotalMilliseconds + " ms");
			reflectionDataWasInitialized = true;
		}
	}
}
