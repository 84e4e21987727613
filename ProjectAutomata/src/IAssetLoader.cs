/*
 * Loads the assets in a file into a list supplied by the caller.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public interface IAssetLoader
	{
		void Load(string file, List<Object> loadedAssets);
	}
}
