/*
 * Loads a network's UI config by copying its name and order. Each of the three tier arrays is
 * converted element by element through TierConfig.Get, which resolves the tile image name to a
 * Sprite.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(ConnectivityNetworkUiConfig))]
	public class CCConnectivityNetworkUiConfigModel : CCSingleSOModel<ConnectivityNetworkUiConfig>
	{
		[Serializable]
		public class TierConfig
		{
			public int tier;
			public string uiTileImage;
			public double cost;
			public string displayName;

			public ConnectivityNetworkUiConfig.TierConfig Get() =>
				new ConnectivityNetworkUiConfig.TierConfig()
				{
					cost = cost,
					displayName = displayName,
					tier = tier,
					uiTileImage = ContentCreationUtil.ResolveAsset<Sprite>(uiTileImage)
				};
		}

		public TierConfig[] tiers;
		public TierConfig[] bridgeTiers;
		public TierConfig[] tunnelTiers;
		public int uiOrder;
		public string networkName;

		public override void LoadData()
		{
			obj.networkName = this.networkName;
			obj.uiOrder = uiOrder;
			// Each tier array is optional; a null one leaves the object's existing array untouched
			// instead of throwing.
			if (tiers != null)
				obj.tiers = tiers.Select(t => t.Get()).ToArray();
			if (bridgeTiers != null)
				obj.bridgeTiers = bridgeTiers.Select(t => t.Get()).ToArray();
			if (tunnelTiers != null)
				obj.tunnelTiers = tunnelTiers.Select(t => t.Get()).ToArray();
		}
	}
}
