/*
 * Serializable set of difficulty settings as multipliers, levels and on/off switches, with Copy
 * producing a separate instance that can be changed without touching the source.
 */
using System;

namespace ProjectAutomata {
	[Serializable]
	public class DifficultyParameters {
		public float balance;
		public float demand;
		public float dispatch;
		public float eventChanceModifier;
		public int eventDifficulty;
		public bool grantAllPermits;
		public bool infiniteMoney;
		public bool infiniteResources;
		public float loan;
		public float pollutionFalloff;
		public float pollutionIntensity;
		public float prices;
		public int resourceDifficultyIndex;
		public float scoreModifier;
		public bool showHelpButtons;
		public bool spawnHelp;
		public bool terraforming;
		public bool traffic;
		public float upkeep;
		public bool easyChains;

		public int presetIndex = -1;

		public DifficultyParameters Copy() {
			// MemberwiseClone is shallow, but every field here is a float, int or bool, so the
			// copy shares no state with the original.
			return (DifficultyParameters) MemberwiseClone();
		}
	}
}
