/*
 * Keeps one layer of a tile-based connectivity network: which tiles are occupied, which edges
 * between neighbouring tiles are connected, who owns each tile, and how each tile is drawn. Place,
 * PlacePath and Remove change the tile map, the edge bits, the owners and the world block flags,
 * then redraw the tile and its neighbours through UpdateTile and DoUpdateTile; DoUpdateTile also
 * feeds the vehicle pathfinder graph. Nearly every step calls the layer's modules in their
 * callOrder, and those hooks can add costs, veto connections, claim tiles or rewrite paths. Awake
 * must run before Initialize, which builds the edge storage and modules, loads savegame data, and
 * sets up pathfinding.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using System.IO;
using System.Runtime.CompilerServices;

namespace ProjectAutomata {
    public class ConnectivityNetworkLayer : MonoBehaviour {
        /// <summary>
        /// When true, Place and Remove also report the tile to the World instance with a placed or
        /// removed mask.
        /// </summary>
        public bool triggerTileUpdate = true;

        [Header("Layer config")]
        public BlockReason layerBlockReason;
        /// <summary>
        /// When set, Serialize writes an empty array and Deserialize ignores its input.
        /// </summary>
        public bool doNotSaveData;
        /// <summary>
        /// Overrides the updateAdjacent argument of Remove, so neighbours are never redrawn after a
        /// removal.
        /// </summary>
        public bool neverUpdateAdjacentTilesOnTileRemoval;

        [Header("Pathfinding")]
        public bool hasPathfinding = false;
        /// <summary>
        /// Build pathfinder: an A* over WorldJITPathfinderGraph that uses CanConnect-based costs,
        /// for planning new paths.
        /// </summary>
        public bool hasBuildPathfinding = false;

        public NodeIndexingMethod pathfindingIndexing = NodeIndexingMethod.REGULAR;
        public NodeIndexingMethod buildPathfindingIndexing = NodeIndexingMethod.REGULAR;

        public PathfinderInstance pathfinder;
        public WorldPathfinderGraph pathfinderGraph;

        public PathfinderInstance buildPathfinder;
        public WorldJITPathfinderGraph buildPathfinderGraph;

        [Header("Visualization")]
        public ConnectivityNetworkVisualizationList baseVisualizations;

        [Header("Financial")]
        public double connectionCost;

        [Header("Debug configuration")]
        public bool supressVisualizationErrors = false;

        /// <summary>
        /// Owner actor id per world tile index, 0 meaning none; sized World.SizeIndex in Awake.
        /// </summary>
        protected byte[] owners;
        protected ConnectivityNetworkLayerVisualizations visualizations;
        protected List<ConnectivityNetworkLayerModule> modules;
        /// <summary>
        /// Each connection between two neighbours is stored once, in a channel of one of the two
        /// tiles: channel 0 is the South edge, channel 1 the West edge, 2 the SouthWest edge and 3
        /// the NorthWest edge. The North edge of (x, y) is therefore channel 0 of (x, y+1), so
        /// writing one tile's edges also changes its neighbours' edges.
        /// </summary>
        protected NBitDataMap layerData; //contains connectivities for each tile
        /// <summary>
        /// Present only for occupied tiles; the key set is what GetAllTiles returns and what gets
        /// saved.
        /// </summary>
        protected Dictionary<int, ConnectivityVisualizationState> tiles; //contains visual data
        /// <summary>
        /// One bit per tile that marks tiles this layer itself occupies, as opposed to tiles that
        /// only a module claims.
        /// </summary>
        protected NBitDataMap _tileMap;

        protected WorldBlock worldBlock;
        protected World worldInstance;

        ConnectivityNetwork _network;
        public ConnectivityNetwork network => _network;

        /// <summary>
        /// Lookup indexed by a 4-bit connectivity value. The true entries (7, 11, 13, 14, 15) are
        /// exactly the values with three or more bits set, so they match the CountConnectedTiles
        /// &gt;= 3 test used for values above 15.
        /// </summary>
        private static bool[] _intersections = new bool[] {
            false, false, false, false, false, false, false, true,
            false, false, false, true, false, true, true, true
        };

        [Flags]
        public enum PlaceOptions {
            NONE = 0,
            FORCE_REPLACE_OWNER = 1,
            DO_NOT_UPDATE_TILE = 2,
        }

        /// <summary>
        /// Index offsets of the 4 direct or 8 diagonal neighbours, chosen by the parent network's
        /// connectivity mode; UpdateTile adds them to a tile index.
        /// </summary>
        public int[] adjacentDirs {
            get { 
                switch(_network.connectivityMode) {
                    case ConnectivityMode.Direct: return Tile.dir4;
                    case ConnectivityMode.Diagonal: return Tile.dir8;
                }

                return null;
            }
        }

        /// <summary>
        /// Same neighbour set as adjacentDirs, as coordinate offsets; both pathfinder graphs are
        /// built with it.
        /// </summary>
        public Int2[] adjacentDirsI {
            get { 
                switch(_network.connectivityMode) {
                    case ConnectivityMode.Direct: return Tile.dir4I;
                    case ConnectivityMode.Diagonal: return Tile.dir8I;
                }

                return null;
            }
        }

        public ConnectivityNetworkLayerVisualizations viz { 
            get {
                return visualizations;
            }
        }

        /// <summary>
        /// Raised once per UpdateTile call, after modules have seen the change.
        /// </summary>
        public event Action<int> onTileUpdate;
        /// <summary>
        /// Raised by every DoUpdateTile, including the neighbour refreshes; suppressor layers
        /// forward these into this layer's DoUpdateTile.
        /// </summary>
        public event Action<int> onDoTileUpdate;

        /// <summary>
        /// Returns the distance between two directly adjacent vehicle pathfinding tiles.
        /// </summary>
        /// <param name="from">Requestor tile</param>
        /// <param name="to">Tile to evaluate</param>
        /// <param name="approachedFrom">Approached from tile</param>
        public virtual int GetVehiclePathfinderAdditionalCost(int from, int to, int approachedFrom, AStarOpenListNode node) {
            // Each module gets the running total and returns the new one, so modules run in
            // callOrder and any of them can add to or replace what earlier ones returned.
            int nodeCost = 0;
            for(int i = 0; i < modules.Count; ++i) {
                nodeCost = modules[i].OnVehiclePathfinderGetAdditionalCost(from, to, approachedFrom, node, nodeCost);
            }


            return nodeCost;
        }

        public virtual int GetBuildPathfinderAdditionalCost(int from, int to, int approachedFrom, AStarOpenListNode node) {
            int nodeCost = 0;
            for(int i = 0; i < modules.Count; ++i) {
                nodeCost = modules[i].OnBuildPathfinderGetAdditionalCost(from, to, approachedFrom, node, nodeCost);
            }

            return nodeCost;
        }

        /// <summary>
        /// Returns the distance between two directly adjacent tiles.
        /// </summary>
        public virtual int GetVehiclePathfinderCost(int from, int to) {
            // Base step cost is 10 for an existing connection and int.MaxValue for none; modules
            // then adjust it in order and may also override the blocked value.
            int cost = IsConnected(from, to) ? 10 : int.MaxValue;
            foreach(var module in modules) {
                cost = module.OnVehiclePathfinderGetCost(from, to, cost);
            }
            return cost;
        }

        public virtual int GetBuildPathfinderCost(int from, int to) {
            // Same chain as the vehicle cost, but driven by whether a connection could be built
            // (CanConnect) rather than whether it exists.
            int cost = CanConnect(from, to) ? 10 : int.MaxValue;
            for(int i = 0; i < modules.Count; ++i) {
                cost = modules[i].OnBuildPathfinderGetCost(from, to, cost);
            }
            return cost;
        }

        /// <summary>
        /// Full update of one tile: module pre-hooks, a redraw of the tile and, unless disabled, of
        /// each valid neighbour, then post-hooks and onTileUpdate. Neighbours go through
        /// DoUpdateTile, not UpdateTile, so the refresh stops one tile out.
        /// </summary>
        public virtual void UpdateTile(int tile, bool updateAdjacent = true) {
            if(!Tile.IsValid(tile)) {
                Debug.LogError("Updating invalid tile " + Tile.GetCoordinateString(tile));
                return;
            }

            for(int i = 0; i < modules.Count; i++) {
                modules[i].OnPreUpdateTile(tile);
            }

            DoUpdateTile(tile);

            if(updateAdjacent) {
                var dirs = adjacentDirs;
                for(int i = 0; i < dirs.Length; ++i) {
                    int adjTile = tile + dirs[i];
                    if(Tile.IsValid(adjTile)) {
                        DoUpdateTile(adjTile);
                    }
                }
            }

            for(int i = 0; i < modules.Count; i++) {
                modules[i].OnPostUpdateTile(tile);
            }

            if(onTileUpdate != null) {
                onTileUpdate(tile);
            }
        }

        /// <summary>
        /// Returns the first module that is a T in callOrder, or null when none is attached.
        /// </summary>
        public T GetModule<T>() where T : ConnectivityNetworkLayerModule {
            for(int i = 0; i < modules.Count; i++) {
                if(modules[i] is T) {
                    return modules[i] as T;
                }
            }

            return default(T);
        }

        /*----------------
         * Tile logic
         *----------------*/
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte GetConnectivity(int x, int y) {
            if(layerData == null) {
                return 0;
            }

            int connectivity = 0;
            connectivity |= layerData.Get(x, y, 0) ? 1 : 0;
            connectivity |= layerData.Get(x, y, 1) ? (1 << 3) : 0;
            connectivity |= layerData.Get(x, y + 1, 0) ? (1 << 2) : 0;
            connectivity |= layerData.Get(x + 1, y, 1) ? (1 << 1) : 0;

            if(_network.connectivityMode == ConnectivityMode.Diagonal) {
                connectivity |= layerData.Get(x, y, 2) ? (1 << 6) : 0;
                connectivity |= layerData.Get(x, y, 3) ? (1 << 5) : 0;
                connectivity |= layerData.Get(x + 1, y + 1, 2) ? (1 << 7) : 0;
                connectivity |= layerData.Get(x + 1, y - 1, 3) ? (1 << 4) : 0;
            }

            return (byte) connectivity;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte GetConnectivity(int index) {
            int x, y;
            Tile.GetCoordinates(index, out x, out y);
            return GetConnectivity(x, y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CountConnectedTiles(int x, int y) {
            int c = 0;
            c += layerData.Get(x, y, 0) ? 1 : 0;
            c += layerData.Get(x, y, 1) ? 1 : 0;
            c += layerData.Get(x, y + 1, 0) ? 1 : 0;
            c += layerData.Get(x + 1, y, 1) ? 1 : 0;

            if(_network.connectivityMode == ConnectivityMode.Diagonal) {
                c += layerData.Get(x, y, 2) ? 1 : 0;
                c += layerData.Get(x, y, 3) ? 1 : 0;
                c += layerData.Get(x + 1, y + 1, 2) ? 1 : 0;
                c += layerData.Get(x + 1, y - 1, 3) ? 1 : 0;
            }

            return c;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CountConnectedTiles(int tile) {
            int x, y;
            Tile.GetCoordinates(tile, out x, out y);
            return CountConnectedTiles(x, y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CountConnectedOneWayTiles(int x, int y) {
            var module = GetModule<OneWayTraversabilityModule>();
            if(!module) {
                return 0;
            }   

            int c = 0;
            var connectivity = GetConnectivity(x, y);
            int dirs = _network.connectivityMode == ConnectivityMode.Direct ? 4 : 8;
            for(int i = 0; i < dirs; i++) {
                if((connectivity & (1 << i)) != 0) {
                    int adjX = x + Tile.dirX[i];
                    int adjY = y + Tile.dirY[i];

                    if(module.IsOneWayTile(adjX, adjY, 0)) {
                        c++;
                    }
                }
            }
            return c;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CountConnectedOneWayTiles(int tile) {
            int x, y;
            Tile.GetCoordinates(tile, out x, out y);
            return CountConnectedOneWayTiles(x, y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsConnected(int fromX, int fromY, int toX, int toY) {
            switch(Tile.GetDirection(fromX, fromY, toX, toY)) { 
            case Direction.South:
                return layerData.Get(fromX, fromY, 0);
            case Direction.East:
                return layerData.Get(fromX + 1, fromY, 1);
            case Direction.North:
                return layerData.Get(fromX, fromY + 1, 0);
            case Direction.West:
                return layerData.Get(fromX, fromY, 1);
            case Direction.SouthEast:
                return layerData.Get(fromX + 1, fromY - 1, 3);
            case Direction.NorthWest:
                return layerData.Get(fromX, fromY, 3);
            case Direction.SouthWest:
                return layerData.Get(fromX, fromY, 2);
            case Direction.NorthEast:
                return layerData.Get(fromX + 1, fromY + 1, 2);
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsConnected(int fromTile, int toTile) {
            int fromX, fromY, toX, toY;
            Tile.GetCoordinates(fromTile, out fromX, out fromY);
            Tile.GetCoordinates(toTile, out toX, out toY);
            return IsConnected(fromX, fromY, toX, toY);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsTraversable(int fromX, int fromY, int toX, int toY) {
            for(int i = 0; i < modules.Count; i++) {
                if (!modules[i].IsTraversable(fromX, fromY, toX, toY)) {
                    return false;
                }
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsTraversable(int fromTile, int toTile) {
            int fromX, fromY, toX, toY;
            Tile.GetCoordinates(fromTile, out fromX, out fromY);
            Tile.GetCoordinates(toTile, out toX, out toY);
            return IsTraversable(fromX, fromY, toX, toY);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsConnectedAndTraversable(int fromX, int fromY, int toX, int toY) {
            return IsConnected(fromX, fromY, toX, toY) && IsTraversable(fromX, fromY, toX, toY);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsConnectedAndTraversable(int fromTile, int toTile) {
            int fromX, fromY, toX, toY;
            Tile.GetCoordinates(fromTile, out fromX, out fromY);
            Tile.GetCoordinates(toTile, out toX, out toY);
            return IsConnectedAndTraversable(fromX, fromY, toX, toY);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetConnectivity(int x, int y, byte connectivity) {
            layerData.Set(x, y, 0, (connectivity & 1) != 0);
            layerData.Set(x, y, 1, (connectivity & (1 << 3)) != 0);
            layerData.Set(x, y + 1, 0, (connectivity & (1 << 2)) != 0);
            layerData.Set(x + 1, y, 1, (connectivity & (1 << 1)) != 0);;

            if(_network.connectivityMode == ConnectivityMode.Diagonal) {
                layerData.Set(x, y, 2, (connectivity & (1 << 6)) != 0);
                layerData.Set(x, y, 3, (connectivity & (1 << 5)) != 0);
                layerData.Set(x + 1, y + 1, 2, (connectivity & (1 << 7)) != 0);
                layerData.Set(x + 1, y - 1, 3, (connectivity & (1 << 4)) != 0);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetConnectivity(int index, byte connectivity) {
            int x, y;
            Tile.GetCoordinates(index, out x, out y);
            SetConnectivity(x, y, connectivity);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UpdateConnectivity(int x, int y, byte connectivity) {
            SetConnectivity(x, y, (byte) (GetConnectivity(x, y) | connectivity));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UpdateConnectivity(int index, byte connectivity) {
            int x, y;
            Tile.GetCoordinates(index, out x, out y);
            UpdateConnectivity(x, y, connectivity);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsIntersection(int index) {
            int x, y;
            Tile.GetCoordinates(index, out x, out y);
            return IsIntersection(x, y);
        }

        /// <summary>
        /// Values up to 15 use the lookup table. A value above 15 has a diagonal bit set and counts
        /// as an intersection when three or more edges are connected; for example, 0x11 (South and
        /// SouthEast) has only two edges and is not one.
        /// </summary>
        public bool IsIntersection(int x, int y) {
            var connectivity = GetConnectivity(x, y);
            if(connectivity > 15) {
                return CountConnectedTiles(x, y) >= 3;
            }
            return _intersections[(int) connectivity];
        }

        /// <summary>
        /// Returns the cost of building this path.
        /// </summary>
        public double GetPathCost(List<int> path) {
            // Single-tile path: pay the new-tile price only if nothing is there yet. Longer paths
            // compare each tile's existing edges with the edges the path needs.
            double cost = 0.0;

            if(path.Count < 2) {
                if(path.Count == 1 && At(path[0], false) == false) {
                    cost += GetPlacingNewTileCost();
                }
            } else { 
                var newConnectivities = ConnectivityUtils.CalculateConnectivities(path, false);

                for(int i = 0; i < path.Count; i++) {
                    var existingConnectivity = GetConnectivity(path[i]);
                    var newConnectivity = newConnectivities[i];

                    // ok means every needed edge already exists. A tile with no needed edges is
                    // also examined, but if it is occupied it adds nothing, because no direction
                    // is new.
                    bool ok = (existingConnectivity & newConnectivity) == newConnectivity;
                    if(!ok || newConnectivity == 0) {
                        // Example: connectionCost 5 and 4 possible directions make an empty tile
                        // cost 20; an occupied tile with South only (1) that needs South and North
                        // (5) gets one new direction and costs 5.
                        if(!At(path[i], false)) {
                            cost += GetPlacingNewTileCost();
                        } else {
                            //try to identify which connections are new and apply them the fee
                            var existingDirs = Tile.GetDirsFromConnectivity(existingConnectivity);
                            var newDirs = Tile.GetDirsFromConnectivity(newConnectivity).Where(d => !existingDirs.Contains(d));
                            float newConnections = newDirs.Count();
                            cost += connectionCost * newConnections;
                        }
                    }
                }
            }

            // Each module's own path cost is added on top, for any path length.
            CallOnModules<double>(module => module.GetPathCost(path), ret => cost += ret);

            return cost;
        }

        public double GetPlacingNewTileCost() {
            return connectionCost * this._network.possibleConnectionDirections;
        }

        public void RemoveAllTiles() {
            foreach(var module in modules) {
                module.Clear();
            }

            // Copies the keys first because Remove deletes from the tiles dictionary being
            // enumerated. Modules are cleared before this, and neighbours are not redrawn per
            // removal.
            foreach(var tile in GetAllTiles().ToArray()) {
                Remove(tile, false);
            }
        }

        public IEnumerable<int> GetAllTiles() {
            // Returns the live key collection, so it changes as tiles are placed or removed.
            return tiles.Keys;
        }

        /// <summary>
        /// An empty path is valid. Adjacent steps need the next tile occupied, connected,
        /// traversable and accepted by every module's Validate. Non-adjacent steps are judged only
        /// by the modules' ValidateNonAdjacentPathSegment.
        /// </summary>
        public bool ValidateVehiclePath(List<int> path) {
            if(path.Count == 0) {
                return true;
            }

            if(!At(path[0], false)) {
                return false;
            }

            int query = path[0];
            for(int i = 1; i < path.Count; ++i) {
                int end = path[i];

                if(Tile.IsAdjacent(query, end)) {
                    if(!(At(end, false) && IsConnectedAndTraversable(query, end))) {
                        return false;
                    }

                    foreach(var module in modules) {
                        if(!module.Validate(query, end)) {
                            return false;
                        }
                    }      
                } else {
                    foreach(var module in modules) {
                        if(!module.ValidateNonAdjacentPathSegment(query, end)) {
                            return false;
                        }
                    }
                }

                query = end;
            }

            return true;
        }

        /// <summary>
        /// A one-tile path is checked directly against the block mask. Longer paths are checked
        /// pair by pair with CanConnect, which also checks blocking, and the first failing pair's
        /// coordinates go into the localized error. Modules run last, and each one writes
        /// validationError through its out argument.
        /// </summary>
        public bool ValidatePathPlacement(List<int> path, out string validationError) {
            validationError = string.Empty;

            if(path.Count == 1 && worldBlock.IsBlocked(path[0], _network.checkBlockMask)) {
                validationError = LocalizedTextTable.instance.cannotBuildHereError;
                return false;
            }

            for(int i = 1; i < path.Count; ++i) {
                int prev = path[i - 1];
                int cur = path[i];

                if(!CanConnect(prev, cur)) {
                    validationError = string.Format(LocalizedTextTable.instance.cannotConnectError, Tile.GetCoordinateString(prev), Tile.GetCoordinateString(cur));
                    return false;
                }
            }

            foreach(var module in modules) {
                if(!module.ValidatePathPlacement(path, out validationError)) {
                    return false;
                }
            }

            return true;
        }

        public void PlacePath(List<int> path, IActor owner = null, byte[] connectivities = null, PlaceOptions options = PlaceOptions.NONE) {
            // When no connectivities are given they are computed from the path itself; entry i
            // belongs to path[i].
            connectivities = connectivities == null ? ConnectivityUtils.CalculateConnectivities(path, false) : connectivities;

            foreach(var module in modules) {
                // Modules may replace the path and its connectivities by ref before anything is
                // placed. The post hooks then receive whatever they left there.
                module.OnPrePlacePath(ref path, ref connectivities, owner);
            }

            for(int i = 0; i < path.Count; ++i) {
                Place(path[i], owner, connectivities[i], options);
            }

            foreach(var module in modules) {
                module.OnPostPlacePath(ref path, ref connectivities, owner);
            }
        }

        public ConnectivityVisualizationState GetVisualizationState(int tileIndex) {
            return tiles[tileIndex];
        }

        /// <summary>
        /// Places a new network tile into the layer. Notifies all modules about the event.
        /// </summary>
        /// <param name="tile">Which tile will be occupied</param>
        /// <param name="connectivity">Which tile connections will be created</param>
        /// <param name="options">Place options</param>
        public void Place(int tile, IActor owner, byte connectivity, PlaceOptions options = PlaceOptions.NONE) {
            if(!Tile.IsValid(tile)) {
                Debug.LogError("Attempted to place network at invalid tile " + Tile.GetCoordinateString(tile));
                return;
            }

            foreach(var module in modules) {
                module.OnPrePlace(tile, connectivity, owner);
            }

            bool existing = At(tile, false);
            _tileMap.Set(tile, 0, true);
            worldBlock.blocked[tile] |= layerBlockReason;
            // Resets the stored drawing state; the redraw in UpdateTile replaces it.
            tiles[tile] = new ConnectivityVisualizationState();
            UpdateConnectivity(tile, connectivity);

            if((options & PlaceOptions.DO_NOT_UPDATE_TILE) == 0) {
                UpdateTile(tile);
            }

            // An existing tile keeps its owner unless FORCE_REPLACE_OWNER is given.
            if(!existing || ((options & PlaceOptions.FORCE_REPLACE_OWNER) != 0)) {
                SetOwner(tile, owner);
            }

            foreach(var module in modules) {
                module.OnPostPlace(tile, connectivity, owner);
            }

            // Post hooks run before the world is notified, so world listeners see the module state
            // after placement.
            if(triggerTileUpdate) {
                worldInstance.UpdateTile(tile, WorldUpdateMask.NETWORK_TILE_PLACED);
            }
        }

        /// <summary>
        /// Does nothing for tiles that are not occupied, including tiles claimed only by modules.
        /// The stored edges are cleared, which also disconnects the neighbours' edges toward this
        /// tile. That is why the tile and, by default, its neighbours are redrawn afterwards.
        /// </summary>
        public void Remove(int tile, bool updateAdjacent = true) {
            if(!At(tile, false))
                return;

            if(neverUpdateAdjacentTilesOnTileRemoval) {
                updateAdjacent = false;
            }

            foreach(var module in modules) {
                module.OnPreRemove(tile);
            }

            _tileMap.Set(tile, 0, false);
            worldBlock.blocked[tile] &= ~layerBlockReason;
            tiles.Remove(tile);
            // Read after tiles.Remove but before the edges are cleared, so modules get the old
            // connections in OnPostRemove.
            var oldConnectivity = GetConnectivity(tile);
            SetConnectivity(tile, 0); //will remove tile connectivity, but keep other data for module removal
            SetOwner(tile, null);

            foreach(var module in modules) {
                module.OnPostRemove(tile, oldConnectivity);
            }

            UpdateTile(tile, updateAdjacent);

            if(triggerTileUpdate) {
                worldInstance.UpdateTile(tile, WorldUpdateMask.NETWORK_TILE_REMOVED);
            }
        }

        /// <summary>
        /// Does nothing when no OneWayTraversabilityModule is attached; MakePathTwoWay below works
        /// the same way.
        /// </summary>
        public void MakePathOneWay(List<int> path, IActor actor) {
            var module = GetModule<OneWayTraversabilityModule>();
            if(module) { 
                module.MakePathOneWay(path, actor);
            }
        }

        public void MakePathTwoWay(List<int> path, IActor actor) {
            var module = GetModule<OneWayTraversabilityModule>();
            if(module) {
                module.MakePathTwoWay(path, actor);
            }
        }

        /// <summary>
        /// A tile counts as present if this layer's map has it or, unless ignoreModules is set, any
        /// module reports it. The modules null check lets this run before Initialize.
        /// </summary>
        public bool At(int index, bool ignoreModules = false) {
            if(_tileMap.Get(index, 0)) {
                return true;
            }

            if(!ignoreModules && modules != null) {
                for(int i = 0; i < modules.Count; ++i) {
                    if(modules[i].Get(index)) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Both tiles must be free of the network's block mask. For neighbours, both one-direction
        /// connectivities must have a registered visualization. Then every module must agree.
        /// Non-adjacent pairs skip the visualization check.
        /// </summary>
        public bool CanConnect(int tile1, int tile2) {
            if(worldBlock.IsBlocked(tile1, _network.checkBlockMask) || worldBlock.IsBlocked(tile2, _network.checkBlockMask)) {
                return false;
            }

            if(Tile.IsAdjacent(tile1, tile2)) {
                var connectivityFrom = Tile.GetConnectivity(tile1, tile2);
                var connectivityTo = Tile.GetConnectivity(tile2, tile1);

                if(!viz.HasVisualization(connectivityFrom) || !viz.HasVisualization(connectivityTo)) {
                    return false;
                }
            }
            
            bool canConnect = true;
            for(int i = 0; i < modules.Count; ++i) {
                if(!modules[i].CanConnect(tile1, tile2)) {
                    canConnect = false;
                    break;
                }
            }

            return canConnect;
        }

        public void CallOnModules(Action<ConnectivityNetworkLayerModule> action) {
            for(int i = 0; i < modules.Count; ++i) {
                action(modules[i]);
            }
        }

        public void CallOnModules<TReturn>(Func<ConnectivityNetworkLayerModule, TReturn> action, Action<TReturn> valueHandler) {
            for(int i = 0; i < modules.Count; ++i) {
                valueHandler(action(modules[i]));
            }
        }

        /// <summary>
        /// With orOperation the result is true as soon as one module returns true, and false with
        /// no modules. Otherwise every module must return true, evaluation stops at the first
        /// false, and no modules gives true.
        /// </summary>
        public bool CallOnModules(Func<ConnectivityNetworkLayerModule, bool> fnc, bool orOperation) {
            bool or = true;
            bool ret = false;

            if(orOperation) {
                if(orOperation == or) {
                    ret = false;
                    for(int i = 0; i < modules.Count; ++i) {
                        ret = ret || fnc(modules[i]);
                        if(ret) {
                            break;
                        }
                    }
                }
            } else {
                ret = true;
                for(int i = 0; i < modules.Count; ++i) {
                    ret = ret && fnc(modules[i]);
                    if(!ret) {
                        break;
                    }
                }
            }      

            return ret;
        }

        /// <summary>
        /// Returns null for empty tiles. When the layer's own owner id resolves to no actor, the
        /// first module owner that resolves is used instead.
        /// </summary>
        public IActor GetOwner(int tile) {
            if(!At(tile, false)) {
                return null;
            }

            var actor = ManagerBehaviour<ActorManager>.instance.GetActor(owners[tile]);
            if(actor == null) {
                for(int i = 0; i < this.modules.Count; i++) {
                    actor = ManagerBehaviour<ActorManager>.instance.GetActor(modules[i].GetOwner(tile));
                    if(actor != null) {
                        return actor;
                    }
                }
            }
            return actor;
        }

        public void SetOwner(int tile, IActor actor) {
            // Stores the actor id as a byte; null stores 0.
            owners[tile] = actor == null ? (byte) 0 : (byte) actor.id;
        }

        public byte[] Serialize() {
            if(doNotSaveData) {
                return new byte[0];
            }

            // Write order is edge data, tile keys, their visualization states, owners, then each
            // module in callOrder. Deserialize reads in exactly this order, so the two must change
            // together.
            using (var ms = new MemoryStream()) {
                using (var writer = new BinaryWriter(ms)) {
                    Serializer.Serialize(writer, layerData.data);

                    var keys = new List<int>();
                    var values = new List<ConnectivityVisualizationState>();

                    foreach(var pair in tiles) {
                        keys.Add(pair.Key);
                        values.Add(pair.Value);
                    }

                    Serializer.Serialize(writer, keys.ToArray());
                    Serializer.Serialize(writer, values.ToArray());
                    Serializer.Serialize(writer, owners);

                    for(int i = 0; i < modules.Count; i++) {
                        modules[i].Serialize(writer);
                    }
                }

                return ms.ToArray();
            }
        }

        public void Deserialize(byte[] data) {
            if(doNotSaveData) {
                return;
            }

            using (var ms = new MemoryStream(data)) {
                using (var reader = new BinaryReader(ms)) {
                    layerData.data = (uint[]) Serializer.Deserialize(reader);
                    // Rebuilds tiles and the tile map from scratch. Only states with drawMain set
                    // mark the tile map, so other saved keys keep their states but the layer
                    // itself does not count them as present.
                    tiles = new Dictionary<int, ConnectivityVisualizationState>();
                    _tileMap = new NBitDataMap(1);

                    var keys = (int[]) Serializer.Deserialize(reader);
                    var values = (ConnectivityVisualizationState[]) Serializer.Deserialize(reader);
                    for(int i = 0; i < keys.Length; ++i) {
                        tiles.Add(keys[i], values[i]);
                        if(values[i].drawMain) {
                            _tileMap.Set(keys[i], 0, true);
                        }
                    }

                    // Replaces the owner array with the saved one, whatever its length.
                    owners = (byte[]) Serializer.Deserialize(reader);

                    for(int i = 0; i < modules.Count; i++) {
                        modules[i].Deserialize(reader);
                    }
                }
            }
        }

        public void AfterSavegameLoad() {
            for(int i = 0; i < modules.Count; i++) {
                modules[i].AfterSavegameLoad();
            }
        }

        /*----------------
         * Init
         *----------------*/
        public void Awake() {
            // Creates the state that Place, At and Deserialize need. The edge storage and module
            // list wait for Initialize, which also needs the parent network found here.
            tiles = new Dictionary<int, ConnectivityVisualizationState>();
            _tileMap = new NBitDataMap(1);

            owners = new byte[World.SizeIndex];
            visualizations = GetComponent<ConnectivityNetworkLayerVisualizations>();

            worldBlock = World.Block;
            worldInstance = ManagerBehaviour<World>.instance;

            _network = GetComponentInParent<ConnectivityNetwork>();
        }

        public void Initialize(byte[] savegameData) {
            // Direct mode uses 2 edge channels (South, West) per tile; diagonal mode adds 2 more
            // (SouthWest, NorthWest).
            layerData = new NBitDataMap(_network.connectivityMode == ConnectivityMode.Direct ? 2 : 4);
            // Sorting by callOrder sets the order of every module hook, of the cost chains and of
            // the module data in savegames.
            modules = GetComponents<ConnectivityNetworkLayerModule>().OrderBy(m => m.callOrder).ToList();

            InitBaseVisualizations();

            //set visualization offsets
            int visualizationBits = _network.connectivityMode == ConnectivityMode.Direct ? 4 : 8;
            int additionalVisualizationBits = 0;

            foreach(var module in modules) {
                module.Initialize(savegameData != null);
                module.SetVisualizationStateOffset(visualizationBits, additionalVisualizationBits);
                module.RegisterVisualizationStates(viz);
                visualizationBits += module.visualizationBits;
                additionalVisualizationBits += module.additionalVisualizationBits;
            }

            viz.InitVisualizations(modules);

            foreach(var layer in viz.visualizationSuppressors) {
                // When a suppressor layer redraws a tile, this layer redraws the same tile, so
                // suppression on it can change.
                layer.onDoTileUpdate += DoUpdateTile; //propagate update events
            }

            // Loaded only after the modules are initialized, because each module reads its own
            // section of the same stream.
            if(savegameData != null) {
                Deserialize(savegameData);
            }

            // Runs last because a loaded game fills the pathfinder graph from the tiles
            // deserialized above.
            InitPathfinding(savegameData != null);
        }

        public void UpdateAllTiles() {
            for(int i = 0; i < World.SizeIndex; ++i) {
                DoUpdateTile(i);
            }
        }

        /// <summary>
        /// Starts at 1.0 and lets each module scale or replace it by ref, in callOrder.
        /// </summary>
        public float GetMovementCoefficient(int index, byte layer) {
            float coeff = 1.0f;
            int moduleCount = modules.Count;
            for(int i = 0; i < moduleCount; ++i) {
                modules[i].OnGetMovementCoefficient(index, layer, ref coeff);
            }
            return coeff;
        }

        public ConnectivityVisualizationSpecialHeightPlane GetSpecialHeightPlane(int tile) {
            // Returns null for tiles that are not present, so the tiles lookup below only runs for
            // tiles that have state.
            return At(tile) ? viz.GetSpecialHeightPlane(tiles[tile]) : null;
        }

        public void UpdatePathfinderGraph(int tile) {
            if(!Tile.IsValid(tile)) {
                Debug.LogError("Updating pathfinder graph at invalid tile " + Tile.GetCoordinateString(tile));
                return;
            }

            if(pathfinderGraph != null) {
                pathfinderGraph.UpdateTile(tile);
            }
        }

        /// <summary>
        /// The graph gets extra neighbours only from modules; the regular neighbours come from
        /// adjacentDirsI.
        /// </summary>
        protected virtual void GetVehiclePathfinderConnections(int tile, List<int> lst) {
            for(int i = 0; i < modules.Count; ++i) {
                modules[i].OnVehiclePathfinderGetAdditionalConnections(tile, lst);
            }
        }

        protected virtual void GetBuildPathfinderAdditionalConnections(int tile, List<int> lst) {
            for(int i = 0; i < modules.Count; ++i) {
                modules[i].OnBuildPathfinderGetAdditionalConnections(tile, lst);
            }
        }

        /// <summary>
        /// Refreshes one tile without touching neighbours: module hooks around the redraw,
        /// onDoTileUpdate, then the vehicle pathfinder graph.
        /// </summary>
        protected virtual void DoUpdateTile(int tile) {
            if(!Tile.IsValid(tile)) {
                Debug.LogError("Updating invalid tile " + Tile.GetCoordinateString(tile));
                return;
            }

            for(int i = 0; i < modules.Count; i++) {
                modules[i].OnPreDoUpdateTile(tile);
            }

            UpdateVisualization(tile);

            for(int i = 0; i < modules.Count; i++) {
                modules[i].OnPostDoUpdateTile(tile);
            }

            if(onDoTileUpdate != null) {
                onDoTileUpdate(tile);
            }
            UpdatePathfinderGraph(tile);
        }

        private void InitPathfinding(bool wasLoadedFromSavegame) {
            if(hasPathfinding) { 
                var arguments = new PathfinderArguments() {
                    options = PathfinderOptions.MULTITHREADED,
                    indexingMethod = pathfindingIndexing,
                    heuristics = new PathfinderHeuristics(Pathfinding.ManhattanHeuristic),
                };

                pathfinderGraph = new WorldPathfinderGraph(GetVehiclePathfinderCost, GetVehiclePathfinderConnections, adjacentDirsI);
                pathfinder = new PathfinderInstance(Pathfinding.astar, pathfinderGraph, arguments, ValidateVehiclePath, GetVehiclePathfinderAdditionalCost);

                // Tiles restored from a savegame never passed through Place, so the graph is
                // filled here for every tile that At reports, including tiles held only by
                // modules.
                if(wasLoadedFromSavegame) {
                    //init pathfinder graph
                    for(int i = 0; i < World.SizeIndex; ++i) {
                        if(At(i)) {
                            pathfinderGraph.UpdateTile(i);
                        }
                    }
                }
            }

            if(hasBuildPathfinding) {
                var arguments = new PathfinderArguments() {
                    indexingMethod = buildPathfindingIndexing,
                };

                buildPathfinderGraph = new WorldJITPathfinderGraph(GetBuildPathfinderCost, GetBuildPathfinderAdditionalConnections, adjacentDirsI);
                // No path validator is passed here, unlike the vehicle pathfinder, which validates
                // with ValidateVehiclePath.
                buildPathfinder = new PathfinderInstance(Pathfinding.astar, buildPathfinderGraph, arguments, null, GetBuildPathfinderAdditionalCost);
            }

            // Modules are told after both pathfinders exist, so they can read them.
            CallOnModules(module => module.OnPathfinderInitialize());
        }

        /*----------------
         * Visualization
         *----------------*/
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateVisualization(int tile) {
            if(!Tile.IsValid(tile)) {
                Debug.LogError("Updating visualization of invalid tile " + Tile.GetCoordinateString(tile));
                return;
            }

            var connectivity = GetConnectivity(tile);
            // Selected reflects only this layer's own tile map, not module claims.
            bool isSelected = At(tile, true);

            // The old drawing is always removed. A new one is drawn and its state stored only
            // while the tile is present and not suppressed.
            viz.CleanVisualization(tile);
            if(At(tile, false) && !viz.IsTileVisualizationSuppressed(tile)) {
                tiles[tile] = viz.DrawVisualization(tile, connectivity, isSelected);
            }
        }

        /// <summary>
        /// Registers each base prefab under its list index as key, then returns the pooled list.
        /// </summary>
        void InitBaseVisualizations() {
            if(!baseVisualizations) {
                return;
            }

            var list = baseVisualizations.GetVisualizations(null);
            for(int i = 0; i < list.Count; ++i) {
                viz.RegisterVisualizationPrefab((ulong) i, list[i]);
            }

            ListPool<GameObject>.Return(list);
        }
    }
}
