/*
 * Manages one tile connectivity network as a set of child layers. The reality layer answers
 * presence, connectivity, movement and pathfinding queries, and separate preview layers are used
 * for display. Create clones a prefab under the network manager, records the prefab identity for
 * savegame reconstruction, initializes the layers unless the world is loading from a save, and
 * registers the network. On load, OnSavegameDeserialize hands each layer its saved bytes by index,
 * and OnSavegameSerialize collects them in the same child order, so layer order must match between
 * saving and loading. Building and resource-destruction events keep the layers' pathfinder graphs
 * current tile by tile.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ProjectAutomata;

namespace ProjectAutomata
{
    [SavegameEntityObject]
    public class ConnectivityNetwork : NetworkManager, IDemolishableProvider, IWorldReadyListener
    {
        /// <summary>
        /// Floor on the value GetMovementCoefficient returns, so this network never slows vehicles
        /// below this factor.
        /// </summary>
        public float minVehiclesSpeedModifier = 0.25f;
        public bool canBeDemolished = true;
        public bool suitableForBlueprint = true;
        
        public PermitType requiredPermit;
        public BlockReason checkBlockMask;
        public ConnectivityMode connectivityMode;
        public ConnectivityNetworkLayer realityLayer;
        public ConnectivityNetworkLayer previewLayer;
        public ConnectivityNetworkLayer buildingConnectionsPreviewLayer; // only for roads for now

        public ConnectivityWaypointSet waypointSet;

        /// <summary>
        /// Holds the prefab identifier that Create stores, marked as the constructor arguments for
        /// rebuilding the network from a savegame.
        /// </summary>
        [SavegameConstructorParams]
        protected object[] constructorParams;

        /// <summary>
        /// One byte array per layer, indexed like layers. OnSavegameSerialize fills it and Init
        /// reads it back when loading.
        /// </summary>
        [SavegameSerialized]
        protected byte[][] layerSavegameData;
        
        /// <summary>
        /// True only when the reality layer's block reason is None.
        /// </summary>
        public bool canBeBuiltOnTop
        {
            get { return realityLayer.layerBlockReason == BlockReason.None; }
        }

        // Determines the amount of possible connection directions
        // Important for automatically adding predefined roads or connections, e.g. within buildings
        public int possibleConnectionDirections
        {
            get
            {
                if(connectivityMode == ConnectivityMode.Diagonal)
                {
                    return 8;
                }

                return 4;
            }
        }

        /// <summary>
        /// Found once, on first access, among active children in hierarchy order. That order is the
        /// index used for save data, and layers added later are not picked up.
        /// </summary>
        private List<ConnectivityNetworkLayer> _layers;
        public List<ConnectivityNetworkLayer> layers
        {
            get
            {
                if (_layers == null)
                    _layers = GetComponentsInChildren<ConnectivityNetworkLayer>().ToList();

                return _layers;
            }
        }

        [SavegameEntityConstructor]
        public static ConnectivityNetwork Create(ConnectivityNetwork prefab)
        {
            var go = GameObject.Instantiate(prefab.gameObject);
            // Parents the clone under the manager and resets its transform to the origin with no
            // rotation.
            go.transform.parent = ManagerBehaviour<ConnectivityNetworkManager>.instance.transform;
            go.transform.position = Vector3.zero;
            go.transform.rotation = Quaternion.identity;
            var network = go.GetComponent<ConnectivityNetwork>();
            network.constructorParams = new object[] { SavegamePrefabIdentifier.Create<ConnectivityNetwork>(prefab.name) };
            // When the world is loading from a save, Initialize does nothing here. The layers are
            // set up later by OnSavegameDeserialize, which has the saved bytes.
            network.Initialize(ManagerBehaviour<World>.instance.isLoadedFromSavegame);
            ManagerBehaviour<ConnectivityNetworkManager>.instance.Register(network);
            return network;
        }

        /// <summary>
        /// layerSavegameData must already be set when this runs, since Init reads its length in
        /// load mode.
        /// </summary>
        public void OnSavegameDeserialize()
        {
            Init(true);
        }

        public void AfterSavegameLoad()
        {
            for(int i = 0; i < layers.Count; i++)
            {
                layers[i].AfterSavegameLoad();
            }
        }

        public void OnSavegameSerialize()
        {
            layerSavegameData = new byte[layers.Count][];
            for(int i = 0; i < layers.Count; i++)
            {
                layerSavegameData[i] = layers[i].Serialize();
            }
        }

        /// <summary>
        /// Called with a single tile by the building and resource events that Init subscribes to,
        /// and passes that tile on to every layer.
        /// </summary>
        public void UpdatePathfinderGraph(int tile)
        {
            foreach(var layer in layers)
            {
                layer.UpdatePathfinderGraph(tile);
            }
        }

        /// <summary>
        /// Turns a tile path into world points. The first and last tiles give their centres. Each
        /// inner tile gives either its centre or the waypoint set's offsets for the turn between
        /// its incoming and outgoing directions. Example: tiles A, B, C give A's centre, then B's
        /// turn waypoints or centre, then C's centre. An empty path gives an empty list.
        /// </summary>
        public List<Vector3> GetWaypointsFromTilePath(List<int> tilePath, ConnectivityNetworkLayer layer = null)
        {
            // A missing layer defaults to the reality layer.
            if (!layer)
                layer = realityLayer;

            var waypointPath = new List<Vector3>();

            if (tilePath.Count > 0)
            {
                waypointPath.Add(World.Pos(tilePath.First()));
                // A single tile gives a single waypoint; two tiles have no turn between them, only
                // the end tile.
                if (tilePath.Count > 1)
                {
                    // Visits inner tiles only, because each one needs a neighbour on both sides.
                    for (int index = 1; index < tilePath.Count - 1; index++)
                    {
                        int tile = tilePath[index];

                        // Without a waypoint set, every inner tile contributes just its centre.
                        if (!waypointSet)
                        {
                            waypointPath.Add(World.Pos(tile));
                            continue;
                        }

                        int last = tilePath[index - 1];
                        int next = tilePath[index + 1];

                        // Both directions point from the tile toward its neighbours, so a straight
                        // run pairs opposite directions.
                        Direction lastDirection = (Direction)Tile.GetDirection(tile, last);
                        Direction nextDirection = (Direction)Tile.GetDirection(tile, next);

                        var waypoints = waypointSet.GetWaypoints(lastDirection, nextDirection);

                        // When no waypoints are defined for this direction pair, the tile centre
                        // is used instead.
                        if (waypoints == null)
                        {
                            waypointPath.Add(World.Pos(tile));
                        }
                        else
                        {
                            // Waypoints are offsets added to the tile's world position.
                            waypointPath.AddRange(waypoints.Select(wp => World.Pos(tile) + wp));
                        }
                    }
                    waypointPath.Add(World.Pos(tilePath.Last()));
                }
            }

            return waypointPath;
        }

        /// <summary>
        /// Clears the reality layer's piece on a tile that something else is built over.
        /// </summary>
        public void OnBuiltOnTop(int tile)
        {
            if (realityLayer)
                realityLayer.Remove(tile, true);
        }

        /// <summary>
        /// A fresh network initializes at once. A loaded one waits for OnSavegameDeserialize so
        /// that the saved bytes are available.
        /// </summary>
        private void Initialize(bool loadedFromSave)
        {
            if (loadedFromSave)
                return;
            Init(loadedFromSave);
        }

        private void Init(bool loadedFromSave)
        {
            for(int i = 0; i < layers.Count; i++)
            {
                // When loading, each layer gets its saved bytes by index. It gets null for a fresh
                // network, or when the save holds fewer entries than there are layers.
                layers[i].Initialize(loadedFromSave && i < layerSavegameData.Length ? layerSavegameData[i] : null);
            }

            if (loadedFromSave)
            {
                // After loading, every layer that keeps save data refreshes all of its tiles.
                // Layers marked doNotSaveData are skipped.
                for (var i = 0; i < layers.Count; i++)
                {
                    var layer = layers[i];

                    if (layer.doNotSaveData)
                        continue;

                    layer.UpdateAllTiles();
                }
            }

            // Keeps pathfinder graphs in step when buildings appear or vanish on a tile and when
            // resources are destroyed.
            ManagerBehaviour<BuildingManager>.instance.OnCreateOrDestroyBuildingOnTile += UpdatePathfinderGraph;
            World.ResourceNodes.OnResourceDestroyed += UpdatePathfinderGraph;
        }

        /// <summary>
        /// Both pathfinders come from the reality layer.
        /// </summary>
        public override PathfinderInstance vehiclePathfinder
        {
            get { return realityLayer.pathfinder;}
        }

        public override PathfinderInstance buildingPathfinder
        {
            get { return realityLayer.buildPathfinder; }
        }

        /// <summary>
        /// Registers with the demolish manager so that GetDemolishables is asked about this
        /// network.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            ManagerBehaviour<DemolishManager>.instance.RegisterProvider(this);
        }

        public override bool At(int index)
        {
            return realityLayer.At(index);
        }

        public override bool IsConnected(int index1, int index2)
        {
            return realityLayer.IsConnected(index1, index2);
        }

        /// <summary>
        /// Adds the layer's base coefficient, the actor's logistics tech value and the base class
        /// value, subtracts 2 overall, then floors the result at minVehiclesSpeedModifier. Example:
        /// 1, 0.5 and 1 give 1.5. Example: 0.5, 0 and 0.5 give -1, which is clamped to 0.25 by
        /// default.
        /// </summary>
        public override float GetMovementCoefficient(int tile, byte layer, IActor actor)
        {
            float baseMovement = realityLayer.GetMovementCoefficient(tile, layer);
            float techMove = actor.techTreeLogistics.GetMovementCoefficientOnTile(tile, layer, this);

            var region = ManagerBehaviour<RegionManager>.instance.GetRegionByTile(tile);

            float faultyDataMove = base.GetMovementCoefficient(tile, layer, actor);

            float finalMove = baseMovement + techMove + faultyDataMove - 3 + 1;

            return Mathf.Max(minVehiclesSpeedModifier, finalMove);
        }

        /// <summary>
        /// Adds the tile as a demolishable only when the reality layer has it, any owner allows
        /// this actor to demolish it, no building stands on it, and no building sits on a neighbour
        /// that the tile connects to. Otherwise it adds nothing.
        /// </summary>
        public void GetDemolishables(IActor actor, int tile, List<IDemolishable> demolishables, HashSet<IDemolishable> lookup = null)
        {
            if (!realityLayer.At(tile))
                return;

            var owner = realityLayer.GetOwner(tile);

            if (owner != null && !owner.CanDemolishNetwork(actor, this, tile))
                return;

            if (ManagerBehaviour<BuildingManager>.instance.HasBuilding(tile))
                return;

            int tileX = 0, tileY = 0;
            Tile.GetCoordinates(tile, out tileX, out tileY);

            // Any connected neighbour that holds a building blocks demolition of this tile.
            // Neighbours off the map are ignored.
            foreach (var dir in Tile.GetDirsFromConnectivity(realityLayer.GetConnectivity(tile)))
            {
                int nx = tileX, ny = tileY;

                Tile.Move(ref nx, ref ny, (int)dir);

                if (Tile.IsValid(nx, ny))
                {
                    int ntile = Tile.GetIndex(nx, ny);
                    if (ManagerBehaviour<BuildingManager>.instance.HasBuilding(ntile))
                    {
                        return;
                    }
                }
            }

            // Demolishable entries are taken from a pool rather than newly allocated.
            var demolishable = ConnectivityDemolishable.pool.Get();
            demolishable.Init(this, tile);
            demolishables.AddWithLookup(demolishable, lookup);
        }

        /// <summary>
        /// Applies the theme's preview colour to both preview layers, if present, when the theme
        /// defines one for this network. Otherwise their colours stay as they are.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            Color networkPreviewLayerColor = new Color();
            if (ManagerBehaviour<ThemeManager>.instance.theme.TryGetNetworkPreviewLayerColor(this, out networkPreviewLayerColor))
            {
                if (previewLayer)
                    previewLayer.viz.visualizationColor = networkPreviewLayerColor;
                if (buildingConnectionsPreviewLayer)
                    buildingConnectionsPreviewLayer.viz.visualizationColor = networkPreviewLayerColor;
            }
        }
    }
}
