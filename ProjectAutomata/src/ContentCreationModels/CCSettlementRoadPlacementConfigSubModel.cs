/*
 * Converts a list of tag and tier pairs into a SettlementRoadPlacementConfig, resolving each tag
 * name to a BuildingTag.
 */
using System.Linq;
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	public class CCSettlementRoadPlacementConfigSubModel
	{
	    public SettlementBuildingRoadTierConfig[] tiers;

	    /// <summary>
	    /// This nested type has the same name as ProjectAutomata.SettlementBuildingRoadTierConfig,
	    /// so the fully qualified name below selects the game type.
	    /// </summary>
	    public class SettlementBuildingRoadTierConfig
		{
			public string tag;
			public int tier;

			public ProjectAutomata.SettlementBuildingRoadTierConfig Get()
			{
				return new ProjectAutomata.SettlementBuildingRoadTierConfig()
				{
					tag = ContentCreationUtil.ResolveGameDataAsset<BuildingTag>(tag),
					tier = tier
				};
			}
		}

		public SettlementRoadPlacementConfig Get()
		{
			return new SettlementRoadPlacementConfig()
			{
				tiers = tiers.Select(t => t.Get()).ToArray()
			};
		}
	}
}
