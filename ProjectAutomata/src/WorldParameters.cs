/*
 * Settings for generating and running a world, from size and seed to AI count and feature toggles;
 * the tutorial and campaign references are left out of serialization and are read only through the
 * two enabled flags.
 */
using Newtonsoft.Json;
using System;

namespace ProjectAutomata {
	[Serializable]
	public class WorldParameters {
		public int aiCount;
		[NonSerialized]
		[JsonIgnore]
		public WGComposition composition;
		public bool enableAchievements;
		public bool enableStaticBatching;
		public bool endGame;
		public DriveLaneSide lane;
		public float regionSize;
		public bool regions;
		public int riverCount;
		public int seed;
		[NonSerialized]
		[GameDataObjectProperty(typeof(SettlementNameList))]
		public SettlementNameList settlementNames;
		[NonSerialized]
		[GameDataObjectProperty(typeof(SettlementNameList))]
		public AiPlayerNameList aiNames;
		public int size;
		public bool techTree;
		[NonSerialized]
		[JsonIgnore]
		public Tutorial tutorial;
		[NonSerialized]
		[JsonIgnore]
		public CampaignConfig campaign;
		public bool assistant;
		
		/// <summary>
		/// Uses Unity's object-to-bool conversion, so it is false when tutorial is null or a
		/// destroyed object.
		/// </summary>
		public bool tutorialEnabled { get { return tutorial; } }
		/// <summary>
		/// Uses the same object-to-bool check as tutorialEnabled; HelpPanelViewModel enables every
		/// help entry only when this is false.
		/// </summary>
		public bool campaignEnabled { get { return campaign; } }
	}
}
