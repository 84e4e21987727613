/*
 * Lets the player build a network link across a wormhole that WormholeManager reports under the
 * mouse, but only when its type matches this mode's wormholeType. Each UpdateInput rebuilds the
 * shared path list: it is either empty or holds four tiles, namely the tile before the entrance,
 * the entrance, the exit and the tile past the exit. Validate, UpdatePreview, GetBuildCost,
 * GetGameAction and Finish all read that list. Prepare must run first, because it caches the
 * network and the tier and tunnel/bridge modules of its layers. Independently, Update draws a mesh
 * over nearby entrances where a link could still be built, rebuilding it only when marked dirty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildModeConnectivityWormholes : BuildMode
    {
        /// <summary>
        /// Found lazily with FindObjectOfType; while no such object exists the search is repeated
        /// on every access and null is returned.
        /// </summary>
        private static BuildModeConnectivityWormholes _instance;
        public static BuildModeConnectivityWormholes instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<BuildModeConnectivityWormholes>();
                }
                return _instance;
            }
        }

        [Header("Network")]
        public ConnectivityNetwork network;
        public WormholeType wormholeType;
        public bool oneWay;
        public Color errorColor = Color.red;
        public Material highlightMaterial;

        [Header("Debug")]
        public int tier;

        [Header("Highlight")]
        public int highlightRange = 40;
        public Mesh highlightMesh;

        /// <summary>
        /// Cached by Prepare from the reality and preview layers; either can be null when that
        /// layer has no TierModule, so every use is guarded.
        /// </summary>
        TierModule tierComponentReality;
        TierModule tierComponentPreview;
        /// <summary>
        /// Read by ValidatePath and IsBlockedByOtherWormhole to look up existing bridges and
        /// tunnels on the reality layer.
        /// </summary>
        TunnelBridgeModule tunnelBridgeReality;
        /// <summary>
        /// Either empty or exactly four tiles in entrance-to-exit order, as filled by
        /// GetWormholePath.
        /// </summary>
        List<int> path = new List<int>();

        /// <summary>
        /// Highlight buffers are sized once in Awake and cleared, not reallocated, on each rebuild.
        /// </summary>
        List<Vector3> _highlightVertexData;
        List<int> _highlightIndexData;
        /// <summary>
        /// Set on enable, after each build, and whenever the mouse moves to another tile; consumed
        /// by RenderTileHighlight.
        /// </summary>
        bool _highlightDirty;
        int _oldX;
        int _oldY;

        /// <summary>
        /// Returns without changing anything if the network or either of its layers is missing, so
        /// the previous settings stay in force.
        /// </summary>
        public void Prepare(ConnectivityNetwork network, WormholeType type, int tier, bool oneWay)
        {
            if (!network || !network.previewLayer || !network.realityLayer)
            {
                return;
            }

            if (EditMode.IsAnyEditModeCurrentlyActive()) EditMode.StopEditModes();

            this.network = network;
            this.wormholeType = type;
            this.tier = tier;
            this.oneWay = oneWay;

            GetNetworkComponents(out this.tierComponentReality, out this.tierComponentPreview, out this.tunnelBridgeReality);
        }

        public void PrepareAndStartMode(ConnectivityNetwork network, WormholeType type, int tier, bool oneWay)
        {
            Prepare(network, type, tier, oneWay);
            StartMode();
        }
        protected override void Awake()
        {
            base.Awake();
            // The highlight scans a square of side 2*highlightRange+1; with 40 that is 81*81 =
            // 6561 tiles, giving room for 26244 vertices (four per quad) and 39366 indices (six
            // per quad).
            int maxHighlightTiles = (2 * highlightRange + 1) * (2 * highlightRange + 1);
            _highlightVertexData = new List<Vector3>(maxHighlightTiles * 4);
            _highlightIndexData = new List<int>(maxHighlightTiles * 6);
            highlightMesh = new Mesh();
            highlightMesh.MarkDynamic();
        }

        public override void OnEnable()
        {
            base.OnEnable();
            _highlightDirty = true;
        }

        /// <summary>
        /// Assumes network was set by Prepare, since it is dereferenced without a check here.
        /// </summary>
        public override void OnDisable()
        {
            base.OnDisable();
            network.previewLayer.viz.ResetColorOverride();
            SimpleTooltip.CloseTooltip();
            ClearPreviews();
        }

        protected override string billDescription => $"Built {network.networkName} network tiles";

        /// <summary>
        /// A tutorial refusal takes priority: the error colour is shown even when valid is true.
        /// </summary>
        protected override void UpdatePreview(bool valid)
        {
            if (ManagerBehaviour<TutorialManager>.instance && !ManagerBehaviour<TutorialManager>.instance.CanPlacePath(path))
            {
                network.previewLayer.viz.SetColorOverride(errorColor);
            }
            else
            {
                if (valid) network.previewLayer.viz.ResetColorOverride();
                else network.previewLayer.viz.SetColorOverride(errorColor);
            }

            // The preview layer is emptied every call and refilled only when a full four-tile path
            // exists.
            ClearPreviews();

            if (path.Count == 4)
            {
                PlacePathAndSetTraversability(network.previewLayer);
                if (tierComponentPreview != null)
                {
                    tierComponentPreview.SetTierPath(path, (byte)tier, Player.activeActor);
                }
            }
        }

        protected override BuildingValidationResponse Validate(out string str)
        {
            return ValidatePath(path, out str);
        }

        /// <summary>
        /// Checks run in order: path length, regional requirements, neighbouring wormholes, then
        /// reality-layer placement. err carries a message only from the regional or placement
        /// checks; the other failures leave it empty.
        /// </summary>
        BuildingValidationResponse ValidatePath(List<int> path, out string err)
        {
            err = string.Empty;
            if (path.Count != 4)
            {
                return BuildingValidationResponse.CANNOT_PLACE;
            }

            if (!BuildModeConnectivityNetwork.instance.CheckConnectivityNetworkRegionalRequirements(network, path, out err))
            {
                return BuildingValidationResponse.CANNOT_PLACE;
            }

            // Index 1 and 2 are the two wormhole ends; indices 0 and 3 are the approach tiles.
            int entrance = path[1];
            int exit = path[2];
            if (IsBlockedByOtherWormhole(entrance, exit))
            {
                return BuildingValidationResponse.CANNOT_PLACE;
            }

            int existingExit;
            // False only when the reality layer already has a bridge or tunnel from this entrance
            // to exactly this exit; then the placement check is skipped, so building over that
            // existing link still validates.
            bool hasNoWormholeAlready = !(tunnelBridgeReality.TryGetBridgeOrTunnelExit(entrance, out existingExit) && exit == existingExit);
            if (hasNoWormholeAlready && !network.realityLayer.ValidatePathPlacement(path, out err))
            {
                return BuildingValidationResponse.CANNOT_PLACE;
            }

            return BuildingValidationResponse.VALID;
        }

        /// <summary>
        /// Used by the highlight, which needs only the verdict.
        /// </summary>
        BuildingValidationResponse ValidatePath(List<int> path)
        {
            return ValidatePath(path, out _);
        }

        /// <summary>
        /// Reality-layer path cost, scaled by the tier multiplier and the tech-tree wormhole
        /// multiplier when a TierModule exists; for example 100 * 1.5 * 0.8 = 120.
        /// </summary>
        protected override double GetBuildCost()
        {
            if (path == null || path.Count != 4)
            {
                return 0;
            }

            double baseCost = network.realityLayer.GetPathCost(path);

            if (tierComponentReality != null)
            {
                baseCost *= tierComponentReality.GetCostMultiplier(tier) * Player.activeActor.techTreeLogistics.GetWormholeCostMultiplier();
            }

            return baseCost;
        }

        /// <summary>
        /// Charges the player (paid to the state, shown at the last path tile), places the path on
        /// the reality layer, applies the tier, plays the clip and dispatches a placed-path event.
        /// </summary>
        protected override void Finish()
        {
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.activeActor.Get<IMoneyAgent>(), State.instance.Get<IMoneyAgent>(), GetBuildCost(), ManagerBehaviour<MoneyManager>.instance.infrastructureConstructionCategory, World.Pos(path[path.Count - 1]));
            PlacePathAndSetTraversability(network.realityLayer);
            if (tierComponentReality != null)
            {
                tierComponentReality.SetTierPath(path, (byte)tier, Player.activeActor);
            }
            if (ManagerBehaviour<AudioManager>.instance)
            {
                ManagerBehaviour<AudioManager>.instance.PlayWormholeClip(wormholeType, network);
            }
            var action = new GameActionPerformedEvent(new PathPlacedGameAction(path), Player.activeActor);
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(action);
            // The entrance now has a reality-layer tile, so the rebuilt highlight drops it.
            _highlightDirty = true;
        }

        /// <summary>
        /// Cleared every frame so that the path stays empty whenever the mouse is off a matching
        /// wormhole.
        /// </summary>
        protected override void UpdateInput()
        {
            int location = MousePos.tileIndex;
            path.Clear();
            if (IsSuitableLocationForWormhole(location, out int wormholeExit))
            {
                GetWormholePath(path, location, wormholeExit);
            }
        }

        protected override object GetGameAction()
        {
            if (path != null && path.Count == 4)
            {
                return new PathPlacedGameAction(path);
            }

            return null;
        }

        void GetNetworkComponents(out TierModule tierComponentReality, out TierModule tierComponentPreview, out TunnelBridgeModule tunnelBridgeReality)
        {
            tierComponentReality = network.realityLayer.GetComponent<TierModule>();
            tierComponentPreview = network.previewLayer.GetComponent<TierModule>();
            tunnelBridgeReality = network.realityLayer.GetComponent<TunnelBridgeModule>();
        }

        void ClearPreviews()
        {
            if (!network || !network.previewLayer) return;
            network.previewLayer.RemoveAllTiles();
        }

        /// <summary>
        /// Takes the direction from entrance to exit and looks at the tiles one step before and
        /// after each end along that direction; any bridge or tunnel entrance on those four tiles
        /// blocks the link.
        /// </summary>
        bool IsBlockedByOtherWormhole(int entrance, int exit)
        {
            byte orthogonalDir = Tile.GetDirectionNonAdjacent(entrance, exit);
            byte orthogonalInvertedDir = Tile.InvertDirection(orthogonalDir);
            return tunnelBridgeReality.HasBridgeOrTunnelEntrance(Tile.Move(entrance, orthogonalDir))
                || tunnelBridgeReality.HasBridgeOrTunnelEntrance(Tile.Move(entrance, orthogonalInvertedDir))
                || tunnelBridgeReality.HasBridgeOrTunnelEntrance(Tile.Move(exit, orthogonalDir))
                || tunnelBridgeReality.HasBridgeOrTunnelEntrance(Tile.Move(exit, orthogonalInvertedDir));
        }

        /// <summary>
        /// wormholeExit is -1 when there is no WormholeManager; true only for a wormhole of this
        /// mode's type.
        /// </summary>
        private bool IsSuitableLocationForWormhole(int tile, out int wormholeExit)
        {
            wormholeExit = -1;
            if (!WormholeManager.instance) return false;
            return (WormholeManager.instance.TryGetWormholeAtLocation(tile, out WormholeType type, out wormholeExit) && type == wormholeType);
        }

        /// <summary>
        /// Appends without clearing, so callers clear the list first; the outer tiles are found by
        /// adding the dir8 index offset for the reversed or forward direction.
        /// </summary>
        void GetWormholePath(List<int> path, int tile, int wormholeExit)
        {
            byte orthogonalDir = Tile.GetDirectionNonAdjacent(tile, wormholeExit);
            byte orthogonalInvertedDir = Tile.InvertDirection(orthogonalDir);
            path.Add(tile + Tile.dir8[orthogonalInvertedDir]);
            path.Add(tile);
            path.Add(wormholeExit);
            path.Add(wormholeExit + Tile.dir8[orthogonalDir]);
        }

        public override void Update()
        {
            base.Update();
            RenderTileHighlight();
        }

        /// <summary>
        /// The mesh is drawn on layer 8 every frame; only its rebuild is skipped when nothing
        /// changed.
        /// </summary>
        void RenderTileHighlight()
        {
            int centerX = MousePos.tileX;
            int centerY = MousePos.tileY;
            if (centerX != _oldX || centerY != _oldY)
            {
                _oldX = centerX;
                _oldY = centerY;
                _highlightDirty = true;
            }
            if (_highlightDirty)
            {
                UpdateHighlight(centerX, centerY);
                _highlightDirty = false;
            }
            Graphics.DrawMesh(highlightMesh, Vector3.zero, Quaternion.identity, highlightMaterial, 8);
        }

        /// <summary>
        /// A tile is highlighted only when neither layer has a tile there, a matching wormhole
        /// starts there, and its four-tile path does not come back CANNOT_PLACE.
        /// </summary>
        void UpdateHighlight(int centerX, int centerY)
        {
            List<int> highlightPath = ListPool<int>.Get();
            _highlightVertexData.Clear();
            _highlightIndexData.Clear();

            // Starting at zero means the computed bounds enclose the origin as well as every quad.
            Vector3 bboxMin = Vector3.zero;
            Vector3 bboxMax = Vector3.zero;

            for (int dy = -highlightRange; dy <= highlightRange; ++dy)
            {
                for (int dx = -highlightRange; dx <= highlightRange; ++dx)
                {
                    int x = centerX + dx;
                    int y = centerY + dy;
                    if (!Tile.IsValid(x, y))
                    {
                        continue;
                    }
                    int index = Tile.GetIndex(x, y);
                    if (!network.previewLayer.At(index, false) && !network.realityLayer.At(index, false) && IsSuitableLocationForWormhole(index, out int exitIndex))
                    {
                        highlightPath.Clear();
                        GetWormholePath(highlightPath, index, exitIndex);
                        if (ValidatePath(highlightPath) != BuildingValidationResponse.CANNOT_PLACE)
                        {
                            // build quad
                            float h0 = 0.01f + World.Height.GetHeightFloatTile(Tile.GetIndex(x, y));
                            // Each corner takes the height of the tile at that corner's index,
                            // lifted 0.01 above the ground.
                            float h1 = 0.01f + World.Height.GetHeightFloatTile(Tile.GetIndex(x, y + 1));
                            float h2 = 0.01f + World.Height.GetHeightFloatTile(Tile.GetIndex(x + 1, y + 1));
                            float h3 = 0.01f + World.Height.GetHeightFloatTile(Tile.GetIndex(x + 1, y));
                            float minH = Mathf.Min(h0, h1);
                            minH = Mathf.Min(minH, h2);
                            minH = Mathf.Min(minH, h3);
                            float maxH = Mathf.Max(h0, h1);
                            maxH = Mathf.Max(maxH, h2);
                            maxH = Mathf.Max(maxH, h3);
                            // Tunnel highlights are flattened to the highest corner so the quad
                            // lies level.
                            if (wormholeType == WormholeType.TUNNEL)
                            {
                                h0 = h3 = h2 = h1 = maxH;
                            }
                            // The quad spans half a tile either side of the centre, for example x
                            // 9.5 to 10.5 and z 19.5 to 20.5 for tile (10,20), split into
                            // triangles 0-1-2 and 2-3-0.
                            int startIndex = _highlightVertexData.Count;
                            float minX = x - 0.5f;
                            float maxX = x + 0.5f;
                            float minY = y - 0.5f;
                            float maxY = y + 0.5f;
                            _highlightVertexData.Add(new Vector3(minX, h0, minY));
                            _highlightVertexData.Add(new Vector3(minX, h1, maxY));
                            _highlightVertexData.Add(new Vector3(maxX, h2, maxY));
                            _highlightVertexData.Add(new Vector3(maxX, h3, minY));
                            _highlightIndexData.Add(startIndex);
                            _highlightIndexData.Add(startIndex + 1);
                            _highlightIndexData.Add(startIndex + 2);
                            _highlightIndexData.Add(startIndex + 2);
                            _highlightIndexData.Add(startIndex + 3);
                            _highlightIndexData.Add(startIndex);
                            bboxMin.x = Mathf.Min(bboxMin.x, minX);
                            bboxMin.y = Mathf.Min(bboxMin.y, minH);
                            bboxMin.z = Mathf.Min(bboxMin.z, minY);
                            bboxMax.x = Mathf.Max(bboxMax.x, maxX);
                            bboxMax.y = Mathf.Max(bboxMax.y, maxH);
                            bboxMax.z = Mathf.Max(bboxMax.z, maxY);
                        }
                    }
                }
            }
            ListPool<int>.Return(highlightPath);
            // Vertices are set before triangles because the triangles index into them; bounds are
            // assigned from the box gathered above.
            highlightMesh.Clear(true);
            highlightMesh.SetVertices(_highlightVertexData);
            highlightMesh.SetTriangles(_highlightIndexData, 0);
            highlightMesh.bounds = new Bounds((bboxMin + bboxMax) / 2, bboxMax - bboxMin);
        }

        /// <summary>
        /// Shared by the preview and the real build so both get the same tiles, tier and direction
        /// rules.
        /// </summary>
        void PlacePathAndSetTraversability(ConnectivityNetworkLayer layer)
        {
            ConnectivityUtils.PlacePath(layer, path, tier, false, Player.activeActor);
            if (oneWay) layer.MakePathOneWay(path, Player.activeActor);
            else layer.MakePathTwoWay(path, Player.activeActor);
        }
    }
}
