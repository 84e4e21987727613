/*
 * Moves bridge and tunnel costs, pathfinder multipliers and a block reason straight onto a
 * TunnelBridgeModule. It then resolves three visualization list names with
 * ResolveAsset<ConnectivityNetworkVisualizationList>.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType = typeof(TunnelBridgeModule))]
	public class CCCTunnelBridgeModuleModel : ContentCreationComponentModel<TunnelBridgeModule>
	{
		/// <summary>
		/// Base and per-tile costs are set separately for bridges and for tunnels, so the four
		/// values are independent.
		/// </summary>
		public double bridgeBaseCost;
		public double tunnelBaseCost;
		public double bridgeTileCost;
		public double tunnelTileCost;

		/// <summary>
		/// Both multipliers default to 1, so their values reach the component unchanged unless the
		/// data overrides them.
		/// </summary>
		public float bridgePathfinderCostMultiplier = 1f;
		public float tunnelPathfinderCostMultiplier = 1f;

		public BlockReason undergroundBlock;

		public string ramps;
		public string segments;
		public string tunnelEntrances;

		#region implemented abstract members of ContentCreationComponentModel

		protected override void _LoadData(TunnelBridgeModule component)
		{
			component.bridgeBaseCost = bridgeBaseCost;
			component.tunnelBaseCost = tunnelBaseCost;
			component.bridgeTileCost = bridgeTileCost;
			component.tunnelTileCost = tunnelTileCost;
			component.bridgePathfinderCostMultiplier = bridgePathfinderCostMultiplier;
			component.tunnelPathfinderCostMultiplier = tunnelPathfinderCostMultiplier;
			component.undergroundBlock = undergroundBlock;
			component.ramps = ContentCreationUtil.ResolveAsset<ConnectivityNetworkVisualizationList>(ramps);
			component.segments = ContentCreationUtil.ResolveAsset<ConnectivityNetworkVisualizationList>(segments);
			// The model's tunnelEntrances name fills the component's tunnelEntrancesRightHanded
			// field, so the two field names do not match.
			component.tunnelEntrancesRightHanded = ContentCreationUtil.ResolveAsset<ConnectivityNetworkVisualizationList>(tunnelEntrances);
		}

		#endregion
	}
}
