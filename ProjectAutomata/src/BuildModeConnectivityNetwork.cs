/*
 * Builds a network path by dragging. The press fixes startTile and the cursor gives endTile.
 * UpdateInput reruns the pathfinder only when an end changes or the search direction is reversed,
 * then redraws the result on the network's preview layer. Prepare must run first: it gathers the
 * layer modules and wraps the layer's build graph with this class's cost and extra-connection
 * delegates, which add overpass jumps when tunnels and bridges are unlocked. On release, the
 * inherited _Update validates and prices the shared path and Finish places it on the reality
 * layer. With multithreaded pathfinding the path may still be pending, so several methods wait for
 * path.isReady.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Assisted build mode which allows you to construct networks interactively.
	/// </summary>
	public class BuildModeConnectivityNetwork : BuildMode
	{
		private static BuildModeConnectivityNetwork _instance;
		public static BuildModeConnectivityNetwork instance { get { if (_instance == null) _instance = FindObjectOfType<BuildModeConnectivityNetwork>(); return _instance; } }

		public ConnectivityNetwork network;
		[Header("Debug")]
		public int startTile = -1;
		public int endTile = -1;

		[System.Serializable]
		public class AdditionalCostOptions
		{
			[GameDataObjectProperty(typeof(ConnectivityNetwork))] 
			public ConnectivityNetwork network;
			public int turnCostPenalty;
		}
		public List<AdditionalCostOptions> additionalCost;

		public Color errorColor;
		[GameDataObjectProperty(typeof(InputButton))] 
		public InputButton reverseRoadIterationButton;
		public Texture2D changeDirectionCursor;

		public int tier = 0;
		public bool oneWay = false;

		public string networkName;
		public bool debugUseAiPathfinder;
		/// <summary>
		/// True while the left button is held outside the UI; refreshed at the start of each
		/// UpdateInput.
		/// </summary>
		[SerializeField] protected bool _pointerDown;
		private bool _multithreadedPathfinding = true;

		private ITechTreeLogistics techTreeLogistics { get { return Player.activeActor.Get<ITechTreeLogistics>(); } }

		#region Build Logic
		private AdditionalCostOptions _currentAdditionalCostOptions;
		private Path path;
		private PathfinderInstance pathfinderWrap;
		private WorldJITPathfinderGraph pathfinderGraphWrap;
		private TierModule tierComponentReality;
		private TierModule tierComponentPreview;
		private TunnelBridgeModule tunnelBridgeReality;
		private OneWayTraversabilityModule oneWayTraversabilityModule;
		private bool _bridgesAvailable;
		private WorldWater _water;

		private PathfinderArguments _pathfinderArguments;

		public void Prepare(ConnectivityNetwork network, string networkName, int tier, bool oneWay)
		{
			// Without a reality layer nothing is set up, and the state of the previous network
			// stays in place.
			if(!network || !network.realityLayer)
			{
				return;
			}

			this.network = network;
			this.networkName = networkName;
			this.tier = tier;
			this.oneWay = oneWay;

			GetNetworkComponents(out tierComponentReality, out tierComponentPreview, out tunnelBridgeReality);

			this.pathfinderGraphWrap = new WorldJITPathfinderGraph(GetBuildPathfinderCost, GetBuildPathfinderAdditionalConnections, this.network.realityLayer.adjacentDirsI);

			this._pathfinderArguments = this.network.realityLayer.buildPathfinder.standardArguments.Clone();
			
			this._currentAdditionalCostOptions = null;
			
			// The first entry whose network name matches, ignoring case, supplies a turn penalty;
			// with no match this class installs no additional cost function, so IsTurn never runs.
			foreach (AdditionalCostOptions additionalCostOption in additionalCost)
			{
				if (string.Equals(this.network.networkName, additionalCostOption.network.networkName, System.StringComparison.OrdinalIgnoreCase))
				{
					this._currentAdditionalCostOptions = additionalCostOption;
					break;
				}
			}
			if (this._currentAdditionalCostOptions != null)
				this._pathfinderArguments.additionalCostFnc = GetBuildPathfinderAdditionalCost;
			
			// This must follow the assignment of _pathfinderArguments, because
			// SetMultithreadedPathfindingActive ignores calls while it is null. It must also come
			// before the PathfinderInstance that receives these arguments.
			SetMultithreadedPathfindingActive(_multithreadedPathfinding);
			
			this.pathfinderWrap = new PathfinderInstance(this.network.realityLayer.buildPathfinder.pathfinder, this.pathfinderGraphWrap, this._pathfinderArguments, null, this.network.realityLayer.GetBuildPathfinderAdditionalCost);
			// Captured once per Prepare for the cost and connection delegates, while UpdateInput
			// checks the tech tree again for each new search.
			this._bridgesAvailable = techTreeLogistics.tunnelsAndBridgesUnlocked;
			this._water = World.Water;
		}
		
		public void SetMultithreadedPathfindingActive(bool value)
		{
			// Before the first Prepare the call is ignored entirely and the requested value is not
			// remembered.
			if(_pathfinderArguments == null)
			{
				return;
			}
			_multithreadedPathfinding = value;
			if(_multithreadedPathfinding)
			{
				_pathfinderArguments.options |= PathfinderOptions.MULTITHREADED;
				_pathfinderArguments.useCustomThreadForMultithreaded = true;
			}
			else
			{
				_pathfinderArguments.options &= ~PathfinderOptions.MULTITHREADED;
				_pathfinderArguments.useCustomThreadForMultithreaded = false;
			}
		}

		public void PrepareAndStartMode(ConnectivityNetwork network, string networkName, int tier, bool oneWay)
		{
			StopModeIfRunning();
			Prepare(network, networkName, tier, oneWay);
			StartMode();
		}

		protected override string billDescription { get { return "Built " + network.networkName + " network tiles"; } }

		public string GetGenericError(int start, int end)
		{
			return string.Format(LocalizedTextTable.instance.cannotConnectError, Tile.GetCoordinateString(start), Tile.GetCoordinateString(end));
		}

		public bool CheckConnectivityNetworkRegionalRequirements(ConnectivityNetwork network, int tile, out string error)
		{
			error = string.Empty;
			// Without a PermitManager every tile fails, with an empty error.
			if (!ManagerBehaviour<PermitManager>.instance)
				return false;

			if (network.requiredPermit && !ManagerBehaviour<PermitManager>.instance.OwnsPermitForTile(Player.activeActor, tile, network.requiredPermit))
			{
				error = LocalizedTextTable.instance.logisticalPermitRequiredError;
				return false;
			}
			return true;
		}

		public bool CheckConnectivityNetworkRegionalRequirements(ConnectivityNetwork network, IEnumerable<int> tiles, out string error)
		{
			error = string.Empty;

			// Stops at the first failing tile and returns its message; an empty sequence passes.
			foreach (int tile in tiles)
			{
				if (!CheckConnectivityNetworkRegionalRequirements(network, tile, out error))
				{
					return false;
				}
			}
			return true;
		}
		#endregion

		#region Build Delegations
		protected virtual void GetBuildPathfinderAdditionalConnections(int tile, List<int> connections)
		{
			// The overpass search aims at endTile, so it is skipped until one is known.
			if(endTile < 0)
			{
				return;
			}
			
			if (_bridgesAvailable)
			{
				byte tileDirectionToEndTile = Tile.GetDirectionNonAdjacent(endTile, tile);	//idx4 is simply an invalid direction with meaningless (sane) output which tells the pathfinder there is no overpass
				// Only directions below 4 are overpass candidates; other tiles get just the normal
				// connections.
				if (tileDirectionToEndTile < 4)
				{
					int otherSide = Tile.Move(endTile, tileDirectionToEndTile);
					int behindThis = Tile.Move(tile, Tile.InvertDirection(tileDirectionToEndTile));
					// The jump is offered only from a tile that can reach otherSide while the tile
					// one step behind it cannot, so the same edge is not added from every tile
					// further back.
					if (ManagerBehaviour<OverpassManager>.instance.TerrainAndBuildingsAllowsOverpass(tile, otherSide) && !ManagerBehaviour<OverpassManager>.instance.TerrainAndBuildingsAllowsOverpass(behindThis, otherSide))
					{
						int distance = Tile.AxisDistance(tile, otherSide);
						int previousTile;
						// Walks otherSide further in the same direction while an overpass from
						// tile is still allowed, for at most distance steps. Example, counting
						// along that direction: tile 0, endTile 5, so otherSide 6 and distance 6.
						// If 7 and 8 are allowed and 9 is not, the loop stops with previousTile 8
						// and distance 4.
						do
						{
							previousTile = otherSide;
							otherSide = Tile.Move(otherSide, tileDirectionToEndTile);
							if (!ManagerBehaviour<OverpassManager>.instance.TerrainAndBuildingsAllowsOverpass(tile, otherSide))
							{
								break;
							}
							distance--;
						}
						while (distance > 0);
						
						// The edge is added only when the walk hit a disallowed tile before its
						// budget ran out and the jump is longer than minOverpassLength; in the
						// example, tile 0 links to 8 when that minimum is below 8.
						if (distance > 0 && Tile.Distance(previousTile, tile) > ManagerBehaviour<OverpassManager>.instance.minOverpassLength)
							connections.Add(previousTile);
					}
				}
			}
			network.realityLayer.buildPathfinderGraph.addConnectionsFnc(tile, connections);
		}

		protected virtual int GetBuildPathfinderCost(int from, int to)
		{
			if(!_bridgesAvailable)
			{
				//No overpasses mean you can't build over water.
				if(!Tile.IsAdjacent(from, to) || _water.IsWater(from) || _water.IsWater(to))
				{
					return int.MaxValue;
				}
			}
			return network.realityLayer.buildPathfinderGraph.costFnc(from, to);
		}
		#endregion

		protected void ClearPreviews()
		{
			// Tolerates a missing network or preview layer, so OnDisable can call it even when
			// nothing was prepared.
			network?.previewLayer?.RemoveAllTiles();
		}

		#region Cursor
		private void UpdateCursor()
		{
			// Leaves the cursor as it is while an asynchronous search is still running.
			if(_multithreadedPathfinding && path != null && !path.isReady)
			{
				return;
			}
			if(!network.realityLayer.GetModule<OneWayTraversabilityModule>())
			{
				return;
			}

			// While dragging, the change-direction cursor shows only if every path tile is already
			// a one-way tile; a single other tile resets the cursor.
			if (path != null && path.isReady && _pointerDown)
			{
				foreach (int tile in path.tiles)
				{
					if (!IsTileValidOneWay(tile))
					{
						UnityCursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
						return;
					}
				}
				UnityCursor.SetCursor(changeDirectionCursor, Vector2.zero, CursorMode.Auto);
				return;
			}
			else
			{
				// Without a drag, only the hovered tile decides.
				if (IsTileValidOneWay(MousePos.tileIndex))
				{
					UnityCursor.SetCursor(changeDirectionCursor, Vector2.zero, CursorMode.Auto);
					return;
				}
			}
			UnityCursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
		}

		private bool IsTileValidOneWay(int tile)
		{
			return network.realityLayer.At(tile, false) && oneWayTraversabilityModule.IsOneWayTile(tile);
		}
		#endregion

		private bool CanPlaceTileAt(int tile)
		{
			if(ManagerBehaviour<World>.instance.block.IsBlocked(MousePos.tileIndex, BlockReason.CantBuildNetwork))
			{
				return false;
			}
			
			foreach (ConnectivityNetwork entity in ManagerBehaviour<ConnectivityNetworkManager>.instance.networkEntities)
			{
				// Tiles held by another network block placement only when that network cannot be
				// demolished.
				if (entity != network && entity.At(tile))
				{
					if (!entity.canBeDemolished)
					{
						return false;
					}
				}
			}
			return true;
		}
			
		public override void OnEnable()
		{
			base.OnEnable();
			InputManager.instance.SetBlockHandler(InputManager.defaultBlocker, reverseRoadIterationButton);
		}

		public override void OnDisable()
		{
			base.OnDisable();
			if(network && network.previewLayer)
			{
				// Resets tint, tooltip, endpoints, path, preview tiles and cursor. ClearPreviews
				// runs before network is set to null because it reaches the preview layer through
				// network.
				network.previewLayer.viz.ResetColorOverride();
			}
			SimpleTooltip.CloseTooltip();
			startTile = -1;
			endTile = -1;
			path = null;
			ClearPreviews();
			network = null;
			UnityCursor.SetCursor(null, Vector2.zero, UnityEngine.CursorMode.Auto);
			InputManager.instance.RemoveBlockHandler(InputManager.defaultBlocker, reverseRoadIterationButton);
		}

		protected override bool IsBuildingRequested()
		{
			// Unlike the base mode, this commits on the first frame the button is up after a drag
			// started, since endTile follows the cursor every frame.
			return startTile != -1 && endTile != -1 && !_pointerDown;
		}

		protected override BuildingValidationResponse Validate(out string str)
		{
			str = string.Empty;
			// A missing or unfound path fails with an empty message, which the base mode answers
			// by closing the tooltip.
			if(path == null || !path.wasFound)
			{
				return BuildingValidationResponse.CANNOT_PLACE;
			}
			
			if (!ManagerBehaviour<TutorialManager>.instance.CanPlacePath(path.tiles))
			{
				return BuildingValidationResponse.CANNOT_PLACE;
			}

			// A path tile that has a bridge exit must have that exit as its previous or next path
			// tile; otherwise the generic error names the path's first and last tiles.
			for (int i = 0, n = path.tiles.Count; i < n; i++)
			{
				int tunnelExit;
				bool tunnelAtThisSpotBlocked = tunnelBridgeReality.TryGetBridgeExit(path.tiles[i], out tunnelExit);
				bool correctNextTile = i < n - 1 && path.tiles[i + 1] == tunnelExit;
				bool correctPreviousTile = i > 0 && path.tiles[i - 1] == tunnelExit;
				if (tunnelAtThisSpotBlocked && !(correctNextTile || correctPreviousTile))
				{
					str = GetGenericError(path.tiles[0], path.tiles[path.tiles.Count - 1]);
					return BuildingValidationResponse.CANNOT_PLACE;
				}
			}
			
			bool value = network.realityLayer.ValidatePathPlacement(path.tiles, out str);
			value &= CheckConnectivityNetworkRegionalRequirements(network, path.tiles, out str);
			return value ? BuildingValidationResponse.VALID : BuildingValidationResponse.CANNOT_PLACE;
		}

		protected override void _Update()
		{
			// Nothing runs while the search is pending, so validation and pricing never see an
			// unfinished path.
			if(_multithreadedPathfinding && path != null && !path.isReady)
			{
				return;
			}
			string str;
			// Releasing over an invalid path cancels the drag by clearing both ends and skips the
			// base tooltip and preview handling.
			if (IsBuildingRequested() && Validate(out str) == BuildingValidationResponse.CANNOT_PLACE)
			{
				startTile = endTile = -1;
				return;
			}
			base._Update();
		}

		protected override void UpdatePreview(bool valid)
		{
			if(_multithreadedPathfinding && path != null && !path.isReady)
			{
				return;
			}
			
			if (valid)
			{
				network.previewLayer.viz.ResetColorOverride();
			}
			else
			{
				network.previewLayer.viz.SetColorOverride(errorColor);
			}
		}

		protected override void UpdateTooltipMessage(double buildCost)
		{
			if(_multithreadedPathfinding && path != null && !path.isReady)
			{
				return;
			}
			// The base mode calls this only after Validate has passed, so path is set here.
			UpdateTooltip(string.Format(LocalizedTextTable.instance.placingPath, path.tiles.Count, Currency.ToString(buildCost), networkName));
		}

		protected override double GetBuildCost()
		{
			if(path == null || !path.wasFound)
			{
				return 0;
			}
			
			// Example: path cost 100 with 30 in tunnels, tier multiplier 2, network multiplier 0.5
			// and wormhole multiplier 3 gives (100 − 30) × 2 × 0.5 = 70, plus 30 × 2 × 3 = 180, so
			// 250 before the upgrade cost. Without a TierModule the layer's path cost is used
			// unchanged.
			double c = network.realityLayer.GetPathCost(path.tiles);
			if(tierComponentReality != null)
			{
				double tunnelLength = 0;
				if (tunnelBridgeReality != null)
				{
					tunnelLength = tunnelBridgeReality.GetPathCost(path.tiles);
					c -= tunnelLength;
				}
				c *= tierComponentReality.GetCostMultiplier(tier) * techTreeLogistics.GetNetworkCostMultiplier(network, tier);
				if(tunnelBridgeReality != null)
				{
					c += tunnelLength * tierComponentReality.GetCostMultiplier(tier) * techTreeLogistics.GetWormholeCostMultiplier();
				}
				c += tierComponentReality.GetUpgradeCost(path.tiles, tier);
			}
			// Negative totals are clamped to zero, so a build never pays money out.
			c = System.Math.Max(c, 0);
			return c;
		}

		protected override void Finish()
		{
			if(path == null || !path.wasFound)
			{
				return;
			}
			
			ClearPreviews();
			SimpleTooltip.CloseTooltip();
			// Tutorial rules may remove tiles first, so the cost and the placed tiles both use the
			// trimmed path.
			ManagerBehaviour<TutorialManager>.instance.RemoveInvalidPathTiles(path.tiles);
			double cost = GetBuildCost();
			if (cost > 0)
			{
				// The charge is located at the path's last tile; a zero cost skips the transfer.
				ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.activeActor.Get<IMoneyAgent>(), State.instance.Get<IMoneyAgent>(), cost, ManagerBehaviour<MoneyManager>.instance.buildingConstructionCategory, World.Pos(path.tiles[path.tiles.Count - 1]));
			}
			if (ManagerBehaviour<AudioManager>.instance)
			{
				// Pre-play runs before the tiles change and the main clip runs after, both with
				// the same path, tier and direction.
				ManagerBehaviour<AudioManager>.instance.PrePlayConnectivityNetworkClip(network, path.tiles, tier, oneWay);
			}
			PlacePathAndSetTraversability(network.realityLayer);
			startTile = endTile = -1;
			if(ManagerBehaviour<AudioManager>.instance)
			{
				ManagerBehaviour<AudioManager>.instance.PlayConnectivityNetworkClip(network, path.tiles, tier, oneWay);
			}
			GameActionPerformedEvent evt = new GameActionPerformedEvent(new PathPlacedGameAction(path.tiles), Player.activeActor);
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(evt);
		}

		private void PlacePathAndSetTraversability(ConnectivityNetworkLayer layer)
		{
			// Used for both the preview and reality layers, so the preview shows the same tier and
			// one-way setting that a build produces.
			ConnectivityUtils.PlacePath(layer, path.tiles, tier, false, Player.activeActor);
			if (oneWay)
			{
				layer.MakePathOneWay(path.tiles, Player.activeActor);
			}
			else
			{
				layer.MakePathTwoWay(path.tiles, Player.activeActor);
			}
		}

		public override void Update()
		{
			// Does nothing, cursor included, until a network with both layers is prepared;
			// OnDisable clears network, so this also stops once the mode ends.
			if(!network || !network.realityLayer || !network.previewLayer)
			{
				return;
			}
			UpdateCursor();
			base.Update();
		}

		protected override void UpdateInput()
		{
			_pointerDown = Input.GetMouseButton(0) && !Utils.IsPointerOverUI();
			bool hasInvokedReverseIteration = false;
			if (InputManager.GetButtonDown(reverseRoadIterationButton))
			{
				// Flipping the search direction forces a new search this frame even if neither end
				// moved.
				PathfinderArguments args = pathfinderWrap.standardArguments;
				args.reverseIteration = !args.reverseIteration;
				hasInvokedReverseIteration = true;
			}

			if (startTile == -1)
			{
				// Before the drag starts, the start used below is the hovered tile itself, which
				// gives a one-tile preview.
				if (_pointerDown && CanPlaceTileAt(MousePos.tileIndex))
				{
					startTile = MousePos.tileIndex;
				}
			}
			endTile = MousePos.tileIndex;
			if (!CanPlaceTileAt(endTile))
			{
				path?.ForceInvalidation();
			}
			else
			{
				// This local endTile holds the path's start and hides the field that holds the
				// target.
				int endTile = this.startTile != -1 ? this.startTile : this.endTile;
				// Searching again only when an end changes or the direction flips avoids a new
				// search every frame while the cursor rests on one tile.
				if(path == null || path.start != endTile || path.target != this.endTile || hasInvokedReverseIteration)
				{
					if (techTreeLogistics.tunnelsAndBridgesUnlocked)
					{
						// Non-adjacent steps, which overpass jumps need, are allowed only once
						// tunnels and bridges are unlocked.
						pathfinderWrap.standardArguments.options &= ~PathfinderOptions.DISABLE_NON_ADJACENT;
					}
					else
					{
						pathfinderWrap.standardArguments.options |= PathfinderOptions.DISABLE_NON_ADJACENT;
					}
					if (path != null)
					{
						// The old path goes back to the shared pool before it is replaced.
						Pathfinding.pathPool.Return(path);
					}
					this.path = pathfinderWrap.FindPath(endTile, this.endTile, null); 
				}
			}
			if (path?.wasFound ?? false)
			{
				// The adjusted path is drawn on a cleared preview layer on every frame it is
				// found.
				path = FixOverpassConnectivity(path);
				ClearPreviews();
				PlacePathAndSetTraversability(network.previewLayer);
				if (tierComponentPreview != null)
				{
					tierComponentPreview.SetTierPath(path.tiles, (byte)tier);
				}
			}
		}

		private Path FixOverpassConnectivity(Path path)
		{
			if (path.wasFound)
			{
				// Count is re-read on each pass, so a tile inserted at i + 1 is visited next.
				// Starting at 1 gives each checked tile a predecessor, so a jump leaving the first
				// tile is left as it is.
				for (int i = 1; i < path.tiles.Count - 1; i++)
				{
					//Technically they're non-adjacent right now, otherwise we wouldn't be in here.
					if (!Tile.IsAdjacent(path.tiles[i], path.tiles[i + 1]))
					{
						int actualBeginning = path.tiles[i];
						int targetEnd = path.tiles[i + 1];
						byte targetDirection = Tile.GetDirectionNonAdjacent(targetEnd, actualBeginning);
						// When the direction between tile i and its predecessor differs from the
						// jump's direction, the neighbour of tile i one step against that
						// direction is inserted as the jump's new start, provided an overpass from
						// it to the far tile is allowed. Otherwise the whole path is invalidated.
						if (Tile.GetDirection(actualBeginning, path.tiles[i - 1]) != targetDirection)
						{
							int newBeginning = Tile.Move(actualBeginning, Tile.InvertDirection(targetDirection));
							if (ManagerBehaviour<OverpassManager>.instance.TerrainAndBuildingsAllowsOverpass(newBeginning, targetEnd))
							{
								path.tiles.Insert(i + 1, newBeginning);
							}
							else
							{
								path.ForceInvalidation();
							}
						}
					}
				}
			}
			return path;
		}

		protected override object GetGameAction()
		{
			if (path == null || !path.wasFound)
			{
				return null;
			}
			return new PathPlacedGameAction(path.tiles);
		}

		private void GetNetworkComponents(out TierModule tierComponentReality, out TierModule tierComponentPreview, out TunnelBridgeModule tunnelBridgeReality)
		{
			// Any of these may be null; GetBuildCost checks the tier and tunnel modules before
			// using them.
			tierComponentReality = this.network.realityLayer.GetComponent<TierModule>();
			tierComponentPreview = this.network.previewLayer.GetComponent<TierModule>();
			tunnelBridgeReality = this.network.realityLayer.GetComponent<TunnelBridgeModule>();
			this.oneWayTraversabilityModule = this.network.realityLayer.GetComponent<OneWayTraversabilityModule>();
		}
		
		private int GetBuildPathfinderAdditionalCost(int fromTile, int toTile, int approachedFromTile, AStarOpenListNode node)
		{
			// Installed only when Prepare found matching options, so _currentAdditionalCostOptions
			// is set whenever this runs; straight steps cost nothing extra.
			if (!IsTurn(approachedFromTile, toTile))
				return 0;

			return _currentAdditionalCostOptions.turnCostPenalty;
		}
		
		private bool IsTurn(int approachedFromTile, int toTile)
		{
			int x1, y1;
			Tile.GetCoordinates(approachedFromTile, out x1, out y1);
			
			int x2, y2;
			Tile.GetCoordinates(toTile, out x2, out y2);

			// The deltas compare the tile before fromTile with the tile after it, two steps apart.
			int xDelta = Mathf.Abs(x1 - x2);
			int yDelta = Mathf.Abs(y1 - y2);

			switch (this._currentAdditionalCostOptions.network.connectivityMode)
			{
				// Example: (0,0) to (2,0) is straight, while (0,0) to (1,1) is a turn.
				case ConnectivityMode.Direct:
					//Horizontal or vertical movement (a turn as long as we have movement on both axes)
					return xDelta != 0 && yDelta != 0;
				// Example: (0,0) to (2,2) is two diagonal steps and counts as straight, while
				// (0,0) to (2,1) or (1,1) is a turn.
				case ConnectivityMode.Diagonal:
					//Diagonal or horizontal or vertical movement (a turn as long as we're not directly going up or down)
					return xDelta != 0 && yDelta != 0 && !(Mathf.Abs(xDelta) == 2 && Mathf.Abs(yDelta) == 2);
				// Other connectivity modes add no turn penalty.
				default:
					return false;
			}
		}
	}
}
