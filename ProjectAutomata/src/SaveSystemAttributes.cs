/*
 * Marker attributes that SaveSystemReflection looks for when it scans loaded types. The
 * class-level ones put a type into its manager, entity, entity component, special-serialized or
 * game data table. The field-level and method-level ones choose which members those tables record.
 * The only value read back in the shown code is the manager queue, which is copied into a per-type
 * table.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
	public class INTERNAL_SavegameSerializableAttribute : Attribute
	{
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
	public class SavegameManagerObjectAttribute : INTERNAL_SavegameSerializableAttribute
	{
		/// <summary>
		/// Copied into SaveSystemReflection.typeQueues when the type is registered as a manager,
		/// and read back through GetTypeQueue.
		/// </summary>
		public int queue = 100;
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
	public class SavegameEntityObjectAttribute : INTERNAL_SavegameSerializableAttribute
	{
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Field, Inherited = true)]
	public class SavegameEntityListAttribute : Attribute
	{
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Field, Inherited = true)]
	public class SavegameSerializedAttribute : Attribute
	{
		public bool isGameDataEntity;
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Field, Inherited = true)]
	public class SavegameConstructorParamsAttribute : Attribute
	{
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct, Inherited = true)]
	public class SavegameSpecialSerializedAttribute : Attribute
	{
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Method, Inherited = true)]
	public class SavegameEntityConstructorAttribute : Attribute
	{
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
	public class SavegameEntityComponentAttribute : Attribute
	{
	}

	[Serializable]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
	public class SavegameGameDataObjectAttribute : Attribute
	{
		/// <summary>
		/// The whole attribute instance is stored in the game data table and returned by
		/// GetGameDataAttribute for that type.
		/// </summary>
		public string gameDataType;
	}
}
