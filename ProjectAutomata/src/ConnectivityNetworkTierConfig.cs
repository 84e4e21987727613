/*
 * Configures one network tier: cost and speed multipliers plus visualization prefab swaps, turned
 * into a lookup once game data is loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu (menuName = "Rise of Industry/Networks/Tier Config")]
    public class ConnectivityNetworkTierConfig : ScriptableObject, IGameDataLoadedListener
	{
		[GameDataObjectProperty(typeof(ConnectivityNetwork))]
		public ConnectivityNetwork network;

		public int tier;
		public float costModifier = 1.0f;
		public float speedModifier = 1.0f;

		[Serializable]
		public class Replacement
        {
			public GameObject original;
			public GameObject replacement;
        }

		public List<Replacement> visualizationReplacements;

		private Dictionary<GameObject, GameObject> _replacementMap = new Dictionary<GameObject, GameObject>();

		public bool TryGetReplacement(GameObject original, out GameObject replacement)
        {
			return _replacementMap.TryGetValue(original, out replacement);
        }

		/// <summary>
		/// Rebuilds the lookup from scratch; two entries with the same original make Add throw, and
		/// TryGetReplacement finds nothing before this runs.
		/// </summary>
		public void OnGameDataLoaded()
		{
			_replacementMap.Clear();
			foreach(var replacement in visualizationReplacements)
			{
				_replacementMap.Add(replacement.original, replacement.replacement);
			}
		}
    }
}
