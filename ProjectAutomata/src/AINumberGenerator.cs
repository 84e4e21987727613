/*
 * Asset that maps a map size to an AI count. The lookup matches sizes exactly, in array order, so
 * the first matching entry wins.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/AI/AINumberGenerator")]
	public class AINumberGenerator : ScriptableObject
	{
		[Serializable]
		public class AINumberSizeMapping
		{
			public int mapSize;

			public int aiCount;
		}

		public AINumberSizeMapping[] sizeMappings;

		public string displayName;

		public int uiOrder;

		public int GetAICount(int mapSize)
		{
			foreach (AINumberSizeMapping mapping in sizeMappings)
			{
				if (mapping.mapSize == mapSize)
				{
					return mapping.aiCount;
				}
			}
			// A size with no entry logs an error and yields 0 AIs instead of throwing.
			Debug.LogError("Could not find AI mapping for map size: " + mapSize);
			return 0;
		}
	}
}
