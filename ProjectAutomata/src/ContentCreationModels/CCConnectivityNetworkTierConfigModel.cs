/*
 * Loads a network tier config: the network is resolved by name, and the tier, cost modifier and
 * speed modifier are copied. Each replacement pair becomes two resolved GameObjects through
 * ReplacementModel.Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(ConnectivityNetworkTierConfig))]
	public class CCConnectivityNetworkTierConfigModel : CCSingleSOModel<ConnectivityNetworkTierConfig>
	{
		[Serializable]
		public class ReplacementModel
		{
			public string original;
			public string replacement;

			public ConnectivityNetworkTierConfig.Replacement Get() =>
				new ConnectivityNetworkTierConfig.Replacement()
				{
					original = ContentCreationUtil.ResolveGameDataAsset<GameObject>(original),
					replacement = ContentCreationUtil.ResolveGameDataAsset<GameObject>(replacement)
				};
		}

		public string network;
		public int tier;
		public float costModifier;
		public float speedModifier;
		public List<ReplacementModel> visualizationReplacements;

		public override void LoadData()
		{
			obj.network = ContentCreationUtil.ResolveGameDataAsset<ConnectivityNetwork>(network);
			obj.tier = tier;
			obj.costModifier = costModifier;
			obj.speedModifier = speedModifier;
			// visualizationReplacements must be non-null, since Select throws on a null source.
			obj.visualizationReplacements =
				visualizationReplacements.Select(e => e.Get()).ToList();
		}
	}
}
