/*
 * A serializable reference to an asset, stored as a type string plus an asset name. The Create
 * overloads record the type's assembly-qualified name, and GetPrefab resolves that string back to
 * a Type and asks GameData.instance for the named asset.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[Serializable]
	public class SavegamePrefabIdentifier
	{
		public string name;

		public string type;

		public static SavegamePrefabIdentifier Create<T>(T obj) where T : UnityEngine.Object
		{
			// typeof(T) is the static type argument, not obj's runtime type, so
			// Create<UnityEngine.Object>(someMaterial) records Object rather than Material.
			return Create(typeof(T), obj.name);
		}

		public static SavegamePrefabIdentifier Create<T>(string name) where T : UnityEngine.Object
		{
			return Create(typeof(T), name);
		}

		public static SavegamePrefabIdentifier Create(Type type, string name)
		{
			return Create(type.AssemblyQualifiedName, name);
		}

		public static SavegamePrefabIdentifier Create(string type, string name)
		{
			return new SavegamePrefabIdentifier
			{
				name = name,
				type = type
			};
		}

		public static SavegamePrefabIdentifier Create(Type type, UnityEngine.Object obj)
		{
			return Create(type, obj.name);
		}

		public object GetPrefab()
		{
			return GameData.instance.GetAsset(ReflectionHelper.GetTypeFast(type), name);
		}
	}
}
