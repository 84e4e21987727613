/*
 * Data asset holding per-AI tuning: tech unlocks granted for free, auction evaluation, hated
 * building categories, and fractions in 0..1 for how much shop demand to aim for and how likely an
 * advancement is paid out at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/AI/Personality")]
	[SavegameGameDataObject(gameDataType = "personalities")]
	public class AiPlayerPersonality : ScriptableObject
	{
		[GameDataObjectProperty(typeof(TechTreeUnlock))]
		public List<TechTreeUnlock> freeUnlocks;
		public AiAuctionsEvaluator auctions;

		[GameDataObjectProperty]
		public List<BuildingCategory> hatedBuildings;

		[Range(0f, 1f)]
		public float demandFulfilledThreshold = 0.9f;

		[Range(0f, 1f)]
		public float payOutAdvancementChance = 0.1f;
		public int advancementContractsVirtualRemainingDays = 60;
	}
}
