/*
 * Wraps one BridgeData from a blueprint while it is being placed. It maps the bridge's four stored
 * points through the objects group's current position and rotation to tile indices.
 * ValidatePlacement checks the tech unlock, the network and that terrain and buildings allow a
 * bridge overpass between the two road tiles. It then generates the real path into _realityTiles
 * and validates that path. PlaceBridgePreview draws a four-point path on the preview layer and
 * tints it when invalid, while PlaceBridgeReality lays the generated path, raises a path-placed
 * event and charges the cost. Both revalidate first if the road tiles moved since the last check.
 */
using System.Collections.Generic;
using BuildModes;
using ProjectAutomata;
using UnityEngine;

namespace Blueprints
{
	public class BlueprintPlacementBridge
	{
		private readonly BridgeData _bridgeData;

		private BlueprintPlacementObjectsGroup _objectsGroup;

		/// <summary>
		/// Road tiles from the last validation; PlaceBridge compares them with the current tiles to
		/// decide whether to validate again.
		/// </summary>
		private int _validatedStartTile;

		private int _validatedEndTile;

		private readonly ConnectivityNetwork _network;

		private readonly Material _invalidMaterial;

		private string _errorMessage;

		public bool blockedBecauseMissingTech = false;

		public BridgeData bridgeData => _bridgeData;

		public BuildingValidationResponse isValid => _isValid;

		private BuildingValidationResponse _isValid = BuildingValidationResponse.CANNOT_PLACE;

		/// <summary>
		/// Filled by path generation and reused for reality placement, the tier path, the placed
		/// event and the location of the cost transfer.
		/// </summary>
		private List<int> _realityTiles = new List<int>();

		public BlueprintPlacementBridge(BridgeData bridgeData, BlueprintPlacementObjectsGroup objectsGroup)
		{
			_bridgeData = bridgeData;
			_objectsGroup = objectsGroup;
			// The network is looked up by name and may be missing; each method that uses it checks
			// first.
			_network = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(_bridgeData.networkName);
			_invalidMaterial = BlueprintPlaceMode.instance.invalidObjectMaterial;
		}

		public void ValidatePlacement()
		{
			// Cleared first so that any early return leaves no stale path behind.
			_realityTiles.Clear();

			int firstTile = GetStartTile();
			int secondTile = GetEndTile();
			_validatedStartTile = firstTile;
			_validatedEndTile = secondTile;

			blockedBecauseMissingTech = false;

			// Defaults to CANNOT_PLACE, so every return below that skips the path check leaves the
			// bridge invalid.
			_isValid = BuildingValidationResponse.CANNOT_PLACE;
			if(!Player.activeActor.techTreeLogistics.tunnelsAndBridgesUnlocked)
			{
				blockedBecauseMissingTech = true;
				return;
			}


			if (!_network || !Tile.IsValid(firstTile) || !Tile.IsValid(secondTile))
				return;

			// Only the BRIDGE overpass type continues; any other type keeps CANNOT_PLACE.
			if (ManagerBehaviour<OverpassManager>.instance.TerrainAndBuildingsAllowsOverpass(firstTile, secondTile, out WormholeType tunnelType))
			{
				if (tunnelType == WormholeType.BRIDGE)
				{
					var module = _network.realityLayer.GetModule<TunnelBridgeModule>();
					if (!module)
						return;

					if (OverpassManager.TryGeneratePath(module, firstTile, secondTile, _realityTiles))
						_isValid = OverpassManager.ValidatePlacement(_realityTiles, _network, out _errorMessage);
				}
			}
		}

		public void PlaceBridgePreview()
		{
			if (!_network)
				return;
			PlaceBridge(_network.previewLayer);
		}

		public void PlaceBridgeReality()
		{
			if (!_network)
				return;

			if (PlaceBridge(_network.realityLayer))
			{
				double cost = CalculateCost();
				// Money moves only after a successful reality placement and only for a positive
				// cost, located at the last tile of the generated path.
				if (cost > 0)
					ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.activeActor.money, State.instance.money, cost, ManagerBehaviour<MoneyManager>.instance.infrastructureConstructionCategory, World.Pos(_realityTiles[_realityTiles.Count - 1]));
			}
		}

		private bool PlaceBridge(ConnectivityNetworkLayer layer)
		{
			bool isReality = layer == _network.realityLayer;

			int firstTile = GetStartTile();
			int secondTile = GetEndTile();
			if ((_validatedStartTile != firstTile) || (_validatedEndTile != secondTile))
				ValidatePlacement();
			
			// Reality placement refuses an invalid bridge, but the preview is still drawn so it
			// can be shown in the invalid color.
			if (isReality && _isValid == BuildingValidationResponse.CANNOT_PLACE)
				return false;


			// Tier 3 is allowed only for one-way bridges, and never while the bridge is invalid.
			bool allowTier3 = _bridgeData.isOneWay;
			if (_isValid == BuildingValidationResponse.CANNOT_PLACE)
				allowTier3 = false;

			if (isReality)
			{
				//This is path from start to end (including ramps)
				OverpassManager.PlacePath(layer, _realityTiles, _bridgeData.tier, allowTier3);
			}
			else
			{
				//Preview needs different path - only from start to ramp start to ramp end to end
				List<int> previewTiles = ListPool<int>.Get();
				// The preview uses just the road start, both ramps and the road end, and is
				// skipped if any of these is not a valid tile.
				previewTiles.Add(GetStartTile());
				previewTiles.Add(GetRampStartTile());
				previewTiles.Add(GetRampEndTile());
				previewTiles.Add(GetEndTile());

				bool allTilesFound = true;
				foreach (int tile in previewTiles)
				{
					if (!Tile.IsValid(tile))
						allTilesFound = false;
				}

				if (allTilesFound)
				{
					OverpassManager.PlacePath(layer, previewTiles, _bridgeData.tier, allowTier3);
				}

				ListPool<int>.Return(previewTiles);
			}


			// The tier path is set from the generated path on both layers.
			TierModule module = layer.GetModule<TierModule>();
			if (module)
				module.SetTierPath(_realityTiles, _bridgeData.tier);

			if (isReality)
			{
				var data = new GameActionPerformedEvent(new PathPlacedGameAction(_realityTiles), Player.activeActor);
				ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(data);
			}

			// Tinting happens after drawing, because it replaces materials on visualizations that
			// the placement just created.
			if (!isReality && isValid == BuildingValidationResponse.CANNOT_PLACE)
				SetPreviewToInvalidColor();
			return true;
		}

		private void SetPreviewToInvalidColor()
		{
			List<int> overpassTiles = ListPool<int>.Get();
			int rampStartTile = GetRampStartTile();
			int rampEndTile = GetRampEndTile();
			int roadOneTile = GetStartTile();
			int roadTwoTile = GetEndTile();
			SetTileMainVisualizationMatToInvalid(rampStartTile, _network.previewLayer);
			SetTileMainVisualizationMatToInvalid(rampEndTile, _network.previewLayer);
			SetTileMainVisualizationMatToInvalid(roadOneTile, _network.previewLayer);
			SetTileMainVisualizationMatToInvalid(roadTwoTile, _network.previewLayer);
			// Collects the tiles between the two ramps; only those present on the preview layer
			// get their additional visualization tinted.
			PathHelper.GetTilesInbetweenWormhole(rampStartTile, rampEndTile, true, overpassTiles);
			foreach (int tile in overpassTiles)
			{
				if (_network.previewLayer.At(tile))
				{
					ConnectivityVisualizationState visualizationState = _network.previewLayer.GetVisualizationState(tile);
					GameObject additionalVisualization = _network.previewLayer.viz.GetAdditionalVisualization(tile, visualizationState);
					if (additionalVisualization)
						_objectsGroup.replaceMaterialHelper.ReplaceMaterial(additionalVisualization, _invalidMaterial);
				}
			}
			ListPool<int>.Return(overpassTiles);
		}

		private void SetTileMainVisualizationMatToInvalid(int tile, ConnectivityNetworkLayer networkLayer)
		{
			// Tiles with no entry on the layer have nothing to tint.
			if (!networkLayer.At(tile))
				return;

			ConnectivityVisualizationState visualizationState = networkLayer.GetVisualizationState(tile);
			GameObject mainVisualization = networkLayer.viz.GetMainVisualization(tile, visualizationState);
			if (mainVisualization)
				_objectsGroup.replaceMaterialHelper.ReplaceMaterial(mainVisualization, _invalidMaterial);
		}


		private int GetRampStartTile()
		{
			// Each tile getter applies the group's rotation to a stored point before taking the
			// tile index, so results change as the group moves or turns.
			return Tile.GetIndex(_objectsGroup.GetChildPosConsideringRotation(_bridgeData.rampOnePos));
		}

		private int GetRampEndTile()
		{
			return Tile.GetIndex(_objectsGroup.GetChildPosConsideringRotation(_bridgeData.rampTwoPos));
		}

		private int GetStartTile()
		{
			return Tile.GetIndex(_objectsGroup.GetChildPosConsideringRotation(_bridgeData.roadOnePos));
		}

		private int GetEndTile()
		{
			return Tile.GetIndex(_objectsGroup.GetChildPosConsideringRotation(_bridgeData.roadTwoPos));
		}

		/// <summary>
		/// The cost comes from the bridge data alone, not from the generated path.
		/// </summary>
		public double CalculateCost() => _bridgeData.CalculateCost();
    }   
}
