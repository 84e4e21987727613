/*
 * Plans road paths for actors on one connectivity network by driving that network's building
 * pathfinder with a custom cost function. Every search takes a lock shared by all instances,
 * copies the blocked tiles and previous paths into instance sets in PrepareSearch, and then runs
 * the pathfinder, which calls back into CostFunction for each step. Initialize must run first to
 * resolve the managers and build the search arguments. Besides point-to-point searches, it can
 * search towards the nearest state road or a map border by swapping in other heuristics.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/AI/Pathfinder")]
	public class AiSharedPathfinder : ScriptableObject, IAiSharedPathfinder
    {
        /// <summary>
        /// The lock is static, so searches on different instances also run one at a time. This
        /// matters because _currentActor is static too.
        /// </summary>
        private static readonly object _pathfinderLock = new object();
	    
		[GameDataObjectProperty(typeof(ConnectivityNetwork))]
		public ConnectivityNetwork network;

		/// <summary>
		/// Copied into the search arguments in Initialize as the search limit. Zero or below means
		/// no limit (int.MaxValue).
		/// </summary>
		public int panic = 100000;

		public CostParameters defaultCostParameters;

		[System.Serializable]
		public class CostParameters
		{
			public int buildRoadPenalty;
			public int buildTurnPenalty;
			public int buildRampPenalty;
			public int buildWormholePenaltyPerTile;

		}
	    
		private bool _initialized;

		private ConnectivityNetwork  _networkInstance;
		private TunnelBridgeModule   _tunnelBridgeModule;
		private HashSet<int>         _blockedTiles = new HashSet<int>();
		/// <summary>
		/// Holds the tiles of earlier paths from the same request, which are costed as if road were
		/// already there.
		/// </summary>
		private HashSet<int>         _previousPathsTiles = new HashSet<int>();
		private CostParameters       _currentSearchCostParameters;
		private PathfinderInstance   _pathfinder;
		private PathfinderArguments  _pathfinderArguments;
		private WormholeManager      _wormholeManager;
		private RegionManager        _regionManager;
		private PermitManager        _permitManager;
		private WorldBlock           _worldBlock;
		private static IActor        _currentActor;

		public Path FindPath(
		    int start, 
		    int target, 
		    IActor actor,
			List<int> blockedTiles = null, 
			List<Path> previousPaths = null)
		{
		    lock (_pathfinderLock)
		    {
		        // A blocked target can never be reached, so an empty pooled path is returned
		        // without searching.
		        if (blockedTiles?.Contains(target) == true)
		            return Pathfinding.pathPool.Get();
				PrepareSearch(actor, blockedTiles, previousPaths, defaultCostParameters);

			    return _pathfinder.FindPath(start, target, _pathfinderArguments);
            }
        }

		public Path FindPath(int start, int target, IActor actor, CostParameters costParameters, List<int> blockedTiles = null, List<Path> previousPaths = null)
		{
		    lock (_pathfinderLock)
		    {
		        // A null costParameters falls back to the defaults.
		        PrepareSearch(actor, blockedTiles, previousPaths, costParameters ?? defaultCostParameters);

			    return _pathfinder.FindPath(start, target, _pathfinderArguments);
            }
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void PrepareSearch(IActor actor, List<int> blockedTiles, List<Path> previousPaths, CostParameters costParameters)
		{
			_currentSearchCostParameters = costParameters;
			_currentActor                = actor;
			// Both sets are cleared and refilled on each search, so nothing from an earlier search
			// reaches CostFunction.
			_blockedTiles.Clear();
			if (blockedTiles != null)
			{
				for (var i = 0; i < blockedTiles.Count; i++)
					_blockedTiles.Add(blockedTiles[i]);
			}

			_previousPathsTiles.Clear();
			if (previousPaths != null)
			{
				for (var i = 0; i < previousPaths.Count; i++)
				{
					var path = previousPaths[i];
					for (var j = 0; j < path.tiles.Count; j++)
						_previousPathsTiles.Add(path.tiles[j]);
				}
			}
		}

		public int CostFunction(int tileFrom, int tileTo, int approachedFrom, AStarOpenListNode node)
		{
			// int.MaxValue marks a step as impassable. A blocked tile can be neither left nor
			// entered.
			if (TileBlocked(tileFrom) || TileBlocked(tileTo))
				return int.MaxValue;

			// An AI player may only step into regions whose permit owner is that exact actor.
			if (_currentActor is AiPlayer)
			{
				var region      = _regionManager.GetRegionByTile(tileTo);
				var permitOwner = _permitManager.GetPermitOwner(region);
				if (!ReferenceEquals(permitOwner, _currentActor))
					return int.MaxValue;
			}

			// A jump between non-adjacent tiles is allowed only when a wormhole at tileFrom leads
			// exactly to tileTo.
			if (!Tile.IsAdjacent(tileFrom, tileTo))
			{
				// Test whether wormhole connects tiles.
				if (!_wormholeManager.TryGetWormholeAtLocation(tileFrom, out var wormholeType, out var wormholeOtherSide) || wormholeOtherSide != tileTo)
					return int.MaxValue;
			}

			var cost          = 0;
			// Entering existing road, or a tile from a previous path, costs nothing apart from any
			// wormhole penalty.
			var roadPresent   = _networkInstance.realityLayer.At(tileTo) || _previousPathsTiles.Contains(tileTo);
			if (!roadPresent)
			{
				if (Turning(approachedFrom, tileTo))
					cost += _currentSearchCostParameters.buildTurnPenalty;
			}

			var wormholePenalty = 0;
			if (_wormholeManager.TryGetWormholeAtLocation(tileFrom, out var wType, out var wOtherSide) && wOtherSide == tileTo)
			{
				// The per-tile penalty applies only when neither end already has an entrance of
				// that wormhole type, meaning the bridge or tunnel would still have to be built.
				if ((wType == WormholeType.BRIDGE
				    && !_tunnelBridgeModule.HasBridgeEntrance(tileFrom)
				    && !_tunnelBridgeModule.HasBridgeEntrance(tileTo))
					|| (wType == WormholeType.TUNNEL
					&& !_tunnelBridgeModule.HasTunnelEntrance(tileFrom)
					&& !_tunnelBridgeModule.HasTunnelEntrance(tileTo)))
					wormholePenalty = _currentSearchCostParameters.buildWormholePenaltyPerTile * (int)Tile.DistanceStraight(tileFrom, tileTo);
			}

			// Example with buildRoadPenalty 10, buildTurnPenalty 5 and buildRampPenalty 20:
			// entering a bare non-flat tile while turning costs 5 + 10 + 20 = 35. A new bridge
			// over a straight distance of 4 at 30 per tile costs 120 plus any turn penalty, and it
			// replaces the road and ramp penalties.
			if (wormholePenalty > 0)
				cost += wormholePenalty;
			else if (!roadPresent)
			{
				cost += _currentSearchCostParameters.buildRoadPenalty;
				if (_worldBlock.IsBlocked(tileTo, BlockReason.NonFlat))
					cost += _currentSearchCostParameters.buildRampPenalty;
			}

			return cost;
		}

		[MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
		private bool TileBlocked(int tile)
		{
			return _blockedTiles.Contains(tile);
		}

		[MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
		private bool Turning(int from, int to)
		{
			// Compares approachedFrom with the next tile. From (0,0) to (2,0) is straight, while
			// from (0,0) to (1,1) differs on both axes and counts as a turn.
			Tile.GetCoordinates(from, out var xFrom, out var yFrom);
			Tile.GetCoordinates(to, out var xTo, out var yTo);

			var manhattanX = Mathf.Abs(xFrom - xTo);
			var manhattanY = Mathf.Abs(yFrom - yTo);

			return manhattanX != 0 && manhattanY != 0;
		}

		public Path FindPathToStateRoad(int start, IActor actor, List<int> blockedTiles = null, List<Path> previousPaths = null)
		{
		    lock (_pathfinderLock)
		    {
		        PrepareSearch(actor, blockedTiles, previousPaths, GetDefaultCostParameters());

		        // Preparing modified arguments to make default pathfinder search for nearest state road.
		        var args = _pathfinderArguments.Clone();
		        args.heuristics = (fromX, fromY, toX, toY) =>
		        {
		            var index         = (int)Tile.GetIndex(toX, toY);
		            var realityLayer  = _networkInstance.realityLayer;
		            var onState = realityLayer.At(index) && realityLayer.GetOwner(index) == State.instance;
		            return onState ? 0 : 10;
		        };

		        // Search using modified args with start tile as target makes search end immediately after search is done with generating successors from that tile.
		        // Generation of successors is enough because cost function will decide how expensive it is to move to a given node
		        // and if this path is available (also cost function takes in account blocked and previous paths).
		        return _pathfinder.FindPath(start, start, args);
            }
        }

		public Path FindPathToBorder(int start, Direction border, IActor actor, List<int> blockedTiles = null, List<Path> previousPaths = null)
		{
		    lock (_pathfinderLock)
		    {
		        PrepareSearch(actor, blockedTiles, previousPaths, GetDefaultCostParameters());

		        var args = _pathfinderArguments.Clone();
		        // Set on the clone only; the shared arguments keep the limit from Initialize.
		        args.panic = int.MaxValue;
		        // The heuristic is ten times the tile distance to the chosen border.
		        args.heuristics = (fromX, fromY, toX, toY) => Tile.DistanceToBorder(toX, toY, border) * 10;

		        // Instead specyfing target we rely on panic value to stop search immediately when target with some distance became visited.
		        return _pathfinder.FindPath(start, start, args);
            }
        }

        public  CostParameters GetDefaultCostParameters() { return defaultCostParameters; }

		public bool ValidatePathPlacement(List<int> tiles)
		{
			var networkLayer = _networkInstance.realityLayer;
			return networkLayer.ValidatePathPlacement(tiles, out _);
		}

		public void Initialize()
		{
			// Runs once per instance; later calls return at once.
			if (_initialized)
				return;

			_networkInstance    = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(network.networkName);
			_tunnelBridgeModule = _networkInstance.realityLayer.GetModule<TunnelBridgeModule>();
			_wormholeManager    = WormholeManager.instance;
			_worldBlock         = ManagerBehaviour<World>.instance.block;
			_permitManager      = ManagerBehaviour<PermitManager>.instance;
			_regionManager      = ManagerBehaviour<RegionManager>.instance;
			// Clones the network pathfinder's standard arguments, so the options and cost function
			// changed here stay local to this instance.
			if (_pathfinder == null)
			{
				_pathfinder                      = _networkInstance.buildingPathfinder;
				_pathfinderArguments             = _pathfinder.standardArguments.Clone();
				_pathfinderArguments.options     &= ~PathfinderOptions.CHECK_DIAGONAL_PATHS; // Disabling diagonal path check because it makes resulting path longer and thus more expensive.
				_pathfinderArguments.additionalCostFnc = CostFunction;
				_pathfinderArguments.panic = panic > 0 ? panic : int.MaxValue;
			}
			_initialized = true;
		}
    }

}
