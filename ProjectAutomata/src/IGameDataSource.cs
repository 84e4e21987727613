/*
 * Lookup of loaded game data assets. Asset lists are fetched by type, by type and group name, or
 * by category. The RO variants return read-only lists, while GetAssets fills an optional preAlloc
 * list so that callers can reuse one. Single assets are found by name, by instance id, or by
 * reading from a BinaryReader, and the TryGetAsset forms report a miss by returning false instead
 * of a value. GetAssetTypes lists the asset types that are known, and UpdateAssetCategory takes an
 * asset whose category is to be refreshed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
	public interface IGameDataSource
	{
		ReadOnlyList<UnityEngine.Object> GetAssetsRO(Type type);

		ReadOnlyList<UnityEngine.Object> GetAssetsRO(Type type, string groupName);

		ReadOnlyList<UnityEngine.Object> GetAssetsRO(DataCategory category);

		List<UnityEngine.Object> GetAssets(Type type, List<UnityEngine.Object> preAlloc = null);

		List<T> GetAssets<T>(List<T> preAlloc = null) where T : UnityEngine.Object;

		List<UnityEngine.Object> GetAssets(Type type, string groupName, List<UnityEngine.Object> preAlloc = null);

		List<T> GetAssets<T>(string groupName, List<T> preAlloc = null) where T : UnityEngine.Object;

		List<T> GetAssets<T>(DataCategory category, List<T> preAlloc = null) where T : UnityEngine.Object, IGameDataObject;

		UnityEngine.Object GetAsset(Type type, string name);

		T GetAsset<T>(string name) where T : UnityEngine.Object;

		UnityEngine.Object GetAsset(int instanceId);

		T GetAsset<T>(int instanceId) where T : UnityEngine.Object;

		UnityEngine.Object GetAsset(Type type, BinaryReader reader);

		T GetAsset<T>(BinaryReader reader) where T : UnityEngine.Object;

		bool TryGetAsset<T>(string name, out T asset) where T : UnityEngine.Object;

		bool TryGetAsset<T>(BinaryReader reader, out T asset) where T : UnityEngine.Object;

		List<Type> GetAssetTypes(List<Type> preAlloc = null);

		void UpdateAssetCategory<T>(T asset) where T : UnityEngine.Object, IGameDataObject;
	}
}
