/*
 * Each frame, this component works out what lies under the mouse tile and asks QueryToolUI to
 * describe it. It checks for a building first, then a resource node, then any connectivity
 * network, and otherwise shows bare terrain; off the map it shows a placeholder, and over UI it
 * hides everything. Awake binds every serialized QueryParameter to a getter in this class and
 * groups the parameters into per-kind lists, which are concatenated with the terrain list for the
 * object shown. _subContext records which object is shown, so ShowInfo runs only when the hovered
 * object changes, and the previous panel is hidden first. Update does nothing while QueryToolUI
 * shows a context this component did not set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
	[LocalizedType]
	public class GlobalQueryProvider : MonoBehaviour
	{
		/// <summary>
		/// Each parameter group here and below is set in the inspector, and every field must be
		/// present, because Awake assigns a valueGetter to each one without a check.
		/// </summary>
		[System.Serializable, LocalizedType]
		public class TerrainParameters
		{
			public QueryParameter pollutionParameter;
			public QueryParameter heightParameter;
			public QueryParameter regionParameter;
			public QueryParameter coordinates;
			public QueryParameter healingPower;
			public QueryParameter regionOwnerParameter;
		}
		
		[System.Serializable, LocalizedType]
		public class NetworkParameters
		{
			public QueryParameter trafficParameter;
			public QueryParameter networksParameter;
			public QueryParameter networkOwnerParameter;
			public QueryParameter networkSpeedParameter;
		}

		[System.Serializable, LocalizedType]
		public class BuildingParameters
		{
			public QueryParameter buildingOwnerParameter;
			public QueryParameter buildingNameParameter;
			public QueryParameter placementTypeParameter;
			public QueryParameter buildingTypeParameter;
			public QueryParameter buildingStatusParameter;
		}

		[System.Serializable, LocalizedType]
		public class ResourceNodeParameters
		{
			public QueryParameter resourceProductParameter;
			public QueryParameter resourceAmountParameter;
		}
		
		[System.Serializable, LocalizedType]
		public class RecipeUserParameters
		{
			public QueryParameter recipeOutputsParameters;
			public QueryParameter efficiencyParameter;
		}

		/// <summary>
		/// Title for bare terrain, used in the last branch of Update.
		/// </summary>
		public string terrainTitle;
		/// <summary>
		/// Title shown whenever the mouse tile lies on any connectivity network.
		/// </summary>
		public string networksTile;

		public TerrainParameters terrainParameters;
		public NetworkParameters networkParameters;
		public BuildingParameters buildingParameters;
		public ResourceNodeParameters resourceNodeParameters;
		public RecipeUserParameters recipeUserParameters;
		
		/// <summary>
		/// Supplies the localized 'none', 'enabled' and 'disabled' strings that the getters fall
		/// back to.
		/// </summary>
		[NonLocalizedField] public GeneralLocalizations generalLocalizations;
		/// <summary>
		/// Supplies the off-map title and the 'working' status text.
		/// </summary>
		[NonLocalizedField] public QueryLocalizations queryLocalizations;
		
		/// <summary>
		/// These lists are filled once in Awake, and the order of the Add calls there is the order
		/// in which the parameters are passed to ShowInfo.
		/// </summary>
		private List<QueryParameter> networkParametersList = new List<QueryParameter>();
		private List<QueryParameter> terrainParametersList = new List<QueryParameter>();
		private List<QueryParameter> resourceNodeParametersList = new List<QueryParameter>();
		private List<QueryParameter> buildingParametersList = new List<QueryParameter>();
		private List<QueryParameter> recipeUserParametersList = new List<QueryParameter>();
		/// <summary>
		/// Awake replaces this with a single '—' parameter, used for the off-map panel.
		/// </summary>
		private List<QueryParameter> noParameters = new List<QueryParameter>();
		
		/// <summary>
		/// Object other than World.instance whose info this component last showed, or null; a
		/// destroyed Unity object also tests false in the bool checks below.
		/// </summary>
		private Object _subContext;

		/// <summary>
		/// Awake runs before any Update, so every parameter has its getter before ShowInfo first
		/// receives it. Note that the network list puts names first and traffic last, unlike the
		/// field order.
		/// </summary>
		private void Awake()
		{
			terrainParameters.pollutionParameter.valueGetter = PollutionAmountParameter;
			terrainParameters.heightParameter.valueGetter = HeightParameter;
			networkParameters.trafficParameter.valueGetter = HeatParameter;
			networkParameters.networksParameter.valueGetter = NetworksParameter;

			terrainParameters.regionParameter.valueGetter = RegionParameter;
			terrainParameters.coordinates.valueGetter = CoordinatesParameter;
			terrainParameters.healingPower.valueGetter = HealingPowerParameter;
			networkParameters.networkOwnerParameter.valueGetter = NetworkOwnerParameter;
			networkParameters.networkSpeedParameter.valueGetter = NetworkSpeedParameter;
			resourceNodeParameters.resourceProductParameter.valueGetter = ResourceProductParameter;
			resourceNodeParameters.resourceAmountParameter.valueGetter = ResourceAmountParameter;
			buildingParameters.buildingOwnerParameter.valueGetter = BuildingOwnerParameter;
			terrainParameters.regionOwnerParameter.valueGetter = RegionOwnerParameter;
			buildingParameters.buildingNameParameter.valueGetter = BuildingNameParameter;
			buildingParameters.placementTypeParameter.valueGetter = PlacementTypeParameter;
			buildingParameters.buildingTypeParameter.valueGetter = BuildingTypeParameter;
			buildingParameters.buildingStatusParameter.valueGetter = BuildingStatusParameter;
			recipeUserParameters.recipeOutputsParameters.valueGetter = RecipeOutputsParameter;
			recipeUserParameters.efficiencyParameter.valueGetter = EfficiencyParameter;

			networkParametersList.Add(networkParameters.networksParameter);
			networkParametersList.Add(networkParameters.networkOwnerParameter);
			networkParametersList.Add(networkParameters.networkSpeedParameter);
			networkParametersList.Add(networkParameters.trafficParameter);

			terrainParametersList.Add(terrainParameters.pollutionParameter);
			terrainParametersList.Add(terrainParameters.heightParameter);
			terrainParametersList.Add(terrainParameters.regionParameter);
			terrainParametersList.Add(terrainParameters.coordinates);
			terrainParametersList.Add(terrainParameters.healingPower);
			terrainParametersList.Add(terrainParameters.regionOwnerParameter);

			resourceNodeParametersList.Add(resourceNodeParameters.resourceProductParameter);
			resourceNodeParametersList.Add(resourceNodeParameters.resourceAmountParameter);

			buildingParametersList.Add(buildingParameters.buildingNameParameter);
			buildingParametersList.Add(buildingParameters.buildingTypeParameter);
			buildingParametersList.Add(buildingParameters.placementTypeParameter);
			buildingParametersList.Add(buildingParameters.buildingOwnerParameter);
			buildingParametersList.Add(buildingParameters.buildingStatusParameter);
			
			recipeUserParametersList.Add(recipeUserParameters.recipeOutputsParameters);
			recipeUserParametersList.Add(recipeUserParameters.efficiencyParameter);

			noParameters = new List<QueryParameter>()
			{
				new QueryParameter() {_name = "—", valueGetter = (c) => "—"}
			};
		}
		
		/// <summary>
		/// Hides the terrain panel only when it is the one currently shown, so that switching to a
		/// building or network does not leave World info visible.
		/// </summary>
		private void ClearTerrainInfo() 
		{
			if (QueryToolUI.instance.currentContext == World.instance)
			{
				QueryToolUI.instance.HideInfo(World.instance);	
			}
		}
		
		private void ClearSubContext()
		{
			if (_subContext)
			{
				QueryToolUI.instance.HideInfo(_subContext);	
				_subContext = null;
			}
		}
		
		private void Update()
		{
			// Another source owns the panel, for example a UI element that set its own context,
			// and hovering the map must not replace it.
			if (QueryToolUI.instance.currentContext != null && QueryToolUI.instance.currentContext != _subContext && QueryToolUI.instance.currentContext != World.instance)
			{
				return;
			}

			// With the pointer over UI, both kinds of map info are hidden so that the panel does
			// not describe a tile hidden behind the UI.
			if (Utils.IsPointerOverUI())
			{
				ClearSubContext();
				ClearTerrainInfo();
				return;
			}
			
			int tile = MousePos.tileIndex;
			
			// For an off-map or border tile the provider itself becomes the context, so the 'not
			// on map' panel is shown once and stays until the cursor returns to the map.
			if (Tile.IsValidAndNotBorder(tile) == false)
			{
				if (SetSubContext(this))
				{
					QueryToolUI.instance.ShowInfo(new QueryInfo(queryLocalizations.notOnMap, ""), noParameters, this);
				}

				return;
			}
			
			// Buildings are checked first, so a building standing on a resource node or a network
			// is shown as a building.
			Building building = BuildingManager.instance.GetBuilding(tile);
			if (building)
			{
				if (SetSubContext(building))
				{
					IEnumerable<QueryParameter> parameters = buildingParametersList;
					// Recipe parameters appear only for buildings with a RecipeUser, placed
					// between the building and terrain parameters; such a building gets 5 + 2 + 6
					// = 13 entries.
					if (building.GetComponent<RecipeUser>())
					{
						parameters = parameters.Concat(recipeUserParametersList);
					}
					parameters = parameters.Concat(terrainParametersList);
					QueryToolUI.instance.ShowInfo(new QueryInfo(building.buildingName, building.description), parameters, building);
				}

				return;
			}
			
			ResourceNode resourceNode = World.instance.resourceNodes.GetResource(tile);
			if (resourceNode)
			{
				if (SetSubContext(resourceNode))
				{
					QueryToolUI.instance.ShowInfo(new QueryInfo(resourceNode.resourceProduct.productName, ""),  resourceNodeParametersList.Concat(terrainParametersList), resourceNode);
				}

				return;
			}
			
			// Every network tile uses ConnectivityNetworkManager.instance as its context, so
			// moving between network tiles does not re-show the panel. The first network found at
			// the tile ends the search.
			foreach (ConnectivityNetwork network in ConnectivityNetworkManager.instance.networkEntities)
			{
				if (network.At(tile))
				{
					if (SetSubContext(ConnectivityNetworkManager.instance))
					{
						QueryToolUI.instance.ShowInfo(new QueryInfo(networksTile, ""),  networkParametersList.Concat(terrainParametersList), ConnectivityNetworkManager.instance);	
					}
				
					return;
				}
			}

			// On plain terrain any sub-context is dropped, and the World panel is shown only when
			// it is not already shown; this keeps ShowInfo from running every frame.
			ClearSubContext();
			
			if (QueryToolUI.instance.currentContext != World.instance)
			{
				QueryToolUI.instance.ShowInfo(new QueryInfo(terrainTitle, ""), terrainParametersList, World.instance);
			}
		}

		// True if new context was set and needs to be initialized
		private bool SetSubContext(Object context)
		{
			// Runs on every call, so a visible terrain panel is hidden even when the sub-context
			// itself is unchanged.
			ClearTerrainInfo();

			// If the context is the same object as last frame, the method returns false and the
			// caller skips ShowInfo. Otherwise the old panel is hidden before the new context is
			// recorded.
			if (_subContext != context)
			{
				if (_subContext)
				{
					QueryToolUI.instance.HideInfo(_subContext);	
				}
				
				_subContext = context;
				
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// The getters ignore their context unless they cast it, and read MousePos at the moment
		/// they are called. The "P" format prints a fraction as a percentage, so 0.25 becomes about
		/// 25.00 %, depending on culture.
		/// </summary>
		private string PollutionAmountParameter(Object context)
		{
			return PollutionManager.instance.GetPollution(MousePos.tileIndex).ToString("P");
		}

		private string HeightParameter(Object context)
		{
			// The displayed height is the stored tile height minus 12, so a stored 15 prints as 3.
			return (World.instance.height.GetHeightTile(MousePos.tileIndex) - 12)
				.ToString();
		}
		
		private string NetworksParameter(Object context)
		{
			int tile = MousePos.tileIndex;
			
			// The list is pooled, so the joined string is built before the list goes back to the
			// pool, and the list must not be used after Return.
			List<string> commaSeparatedNetworkList = ListPool<string>.Get();

			foreach (ConnectivityNetwork network in ConnectivityNetworkManager.instance.networkEntities)
			{
				// Only networks that have an owner at this tile are named. Names are joined with
				// commas and no spaces, and the result is an empty string when none match.
				if (network.At(tile) && network.realityLayer.GetOwner(tile) != null)
				{
					commaSeparatedNetworkList.Add(network.networkName);
				}
			}
			
			string result = String.Join(",", commaSeparatedNetworkList);
			ListPool<string>.Return(commaSeparatedNetworkList);
			
			return result;
		}

		private string HeatParameter(Object context)
		{
			return TrafficHeatmapManager.instance.GetHeatUnclamped(MousePos.tileIndex).ToString("P");
		}

		/// <summary>
		/// Falls back to the localized 'none' when the tile belongs to no region.
		/// </summary>
		private string RegionParameter(Object context)
		{
			return RegionManager.instance.GetRegionByTile(MousePos.tileIndex)?.regionName
			       ?? generalLocalizations.ui.none;
		}
		
		private string CoordinatesParameter(Object context)
		{
			return $"x: {MousePos.tileX} , y: {MousePos.tileY}";
		}
		
		private string HealingPowerParameter(Object context)
		{
			// Reads the cleaning value by x and y coordinates rather than by tile index.
			return PollutionManager.instance.pollutionStrategy.GetCleaning(MousePos.tileX, MousePos.tileY).ToString("P");
		}

		private string NetworkOwnerParameter(Object context)
		{
			int tile = MousePos.tileIndex;
			
			List<string> commaSeparatedNetworkList = ListPool<string>.Get();

			foreach (ConnectivityNetwork network in ConnectivityNetworkManager.instance.networkEntities)
			{
				// Uses the same filter as NetworksParameter, so owners line up one-to-one with the
				// network names; an actor owning two networks here appears twice.
				if (network.At(tile) && network.realityLayer.GetOwner(tile) != null)
				{
					commaSeparatedNetworkList.Add(network.realityLayer.GetOwner(tile).actorName);
				}
			}
			
			string result = String.Join(",", commaSeparatedNetworkList);
			ListPool<string>.Return(commaSeparatedNetworkList);
			
			return result;
		}

		private string NetworkSpeedParameter(Object context)
		{
			int tile = MousePos.tileIndex;
			
			List<string> commaSeparatedNetworkList = ListPool<string>.Get();

			foreach (ConnectivityNetwork network in ConnectivityNetworkManager.instance.networkEntities)
			{
				// There is no owner filter here, so this list can have more entries than the name
				// and owner lists for the same tile.
				if (network.At(tile))
				{
					float amount = network.GetMovementCoefficient(tile, 0, Player.activeActor);
					commaSeparatedNetworkList.Add(amount.ToString("P"));
				}
			}
			
			string result = String.Join(",", commaSeparatedNetworkList);
			ListPool<string>.Return(commaSeparatedNetworkList);
			
			return result;
		}
		
		private string ResourceProductParameter(Object context)
		{
			// Returns null rather than 'none' when the context is not a ResourceNode.
			return (context as ResourceNode)?.resourceProduct.productName;
		}

		private string ResourceAmountParameter(Object context)
		{
			return (context as ResourceNode)?.resourceAmount.ToString();
		}

		private string BuildingOwnerParameter(Object context)
		{
			return (context as Building)?.GetOwner()?.actorName ?? generalLocalizations.ui.none;
		}

		private string RegionOwnerParameter(Object context)
		{
			// The owner is whoever holds the full permit for the tile's region, or 'none' when no
			// holder is returned.
			int tile = MousePos.tileIndex;
			var region = RegionManager.instance.GetRegionByTile(tile);
			return PermitManager.instance.GetPermitOwner(region, PermitManager.instance.fullPermit)?.actorName ?? generalLocalizations.ui.none;
		}

		private string BuildingNameParameter(Object context)
		{
			return (context as Building)?.buildingName ?? generalLocalizations.ui.none;
		}

		private string PlacementTypeParameter(Object context)
		{
			// Entries are checked in order, and the first one tagged Coast or Water decides the
			// result; within a single entry, Coast is checked before Water. If no entry has either
			// tag the result is Land, and a context that is not a building gives 'none'.
			BuildingTopologyEntry[] buildingPlacementTopology = (context as Building)?.topology.affectedTiles;
			if (buildingPlacementTopology != null)
			{
				foreach (var entry in buildingPlacementTopology)
				{
					if (entry.HasTag("Coast")) 
					{
						return "Sand";
					}
					else if (entry.HasTag("Water"))
					{
						return "Water";
					}
				}

				return "Land";
			}

			return generalLocalizations.ui.none;
		}

		private string BuildingTypeParameter(Object context)
		{
			return (context as Building)?.category?.categoryName ?? generalLocalizations.ui.none;
		}
		
		private string BuildingStatusParameter(Object context)
		{
			Building building = context as Building;
			if (!building)
			{
				return generalLocalizations.ui.none;
			}
			List<string> commaSeparatedBuildingStatusList = ListPool<string>.Get();

			// Enabled or disabled is always listed, and working is appended only when IsWorking is
			// set; UserEnabled|IsWorking gives the enabled text, a comma, then the working text.
			var status = building.buildingStateFlags;
			
			if (status.HasFlag(BuildingStateFlags.UserEnabled))
			{
				commaSeparatedBuildingStatusList.Add(generalLocalizations.ui.enabled);
			}
			else
			{
				commaSeparatedBuildingStatusList.Add(generalLocalizations.ui.disabled);
			}
			
			if (status.HasFlag(BuildingStateFlags.IsWorking))
			{
				commaSeparatedBuildingStatusList.Add(queryLocalizations.working);
			}

			string result = String.Join(",", commaSeparatedBuildingStatusList);
			ListPool<string>.Return(commaSeparatedBuildingStatusList);

			return result;
		}
		
		private string RecipeOutputsParameter(Object context)
		{
			List<string> commaSeparatedProductList = ListPool<string>.Get();

			// Any missing link (not a building, no RecipeUser, or no current recipe) leaves the
			// list empty and yields an empty string.
			ProductList products = (context as Building)?.GetComponent<RecipeUser>()?.currentRecipe?.result;
			if (products != null)
			{
				foreach (Product product in products)
				{
					commaSeparatedProductList.Add(product.definition.productName);
				}
			}

			string result = String.Join(",", commaSeparatedProductList);
			ListPool<string>.Return(commaSeparatedProductList);

			return result;
		}

		private string EfficiencyParameter(Object context)
		{
			// A missing building or efficiency component counts as 0 and is shown as a zero
			// percentage.
			float efficiency = (context as Building)?.GetComponent<IBuildingEfficiency>()?.efficiency ?? 0;
			return efficiency.ToString("P");
		}
	}
}
