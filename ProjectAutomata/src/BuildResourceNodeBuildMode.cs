/*
 * Provides the brush tool that places copies of one resource node over a round area of tiles.
 * PrepareMode must run first, since it supplies the prefab, mesh and property block that every
 * frame relies on. Each frame, UpdateInput reads the tile under the mouse, the mouse button and
 * the brush size. _Update then rebuilds a preview mesh of the tiles inside the brush and tints it
 * by whether terraform permits allow the whole area. While the button is held and permits allow
 * it, it creates nodes on the free tiles, attaches them to resource sites, charges the player and
 * plays a throttled sound.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildResourceNodeBuildMode : EditMode
    {
        /// <summary>
        /// Shader property ID for "_Color", looked up once so the per-frame SetColor call avoids a
        /// string lookup.
        /// </summary>
        private static readonly int Color = Shader.PropertyToID("_Color");
        
        /// <summary>
        /// On first access, finds the scene instance with FindObjectOfType and caches it in
        /// _instance for later calls.
        /// </summary>
        new public static BuildResourceNodeBuildMode instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<BuildResourceNodeBuildMode>();
                }

                return _instance;
            }
        }

        private static BuildResourceNodeBuildMode _instance;

        public int maxBrushSize;
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton brushIncreaseSizeButton;
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton brushDecreaseSizeButton;
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton brushChangeSizeAxis;
        public Material brushMaterial;

        [System.NonSerialized]
        public ResourceNode resourceNodePrefab;

        /// <summary>
        /// Brush radius in tiles. UpdateInput clamps it to 1..maxBrushSize before _Update reads it,
        /// because EditMode.Update calls them in that order.
        /// </summary>
        private int brushRange;
        
        /// <summary>
        /// Last valid tile under the mouse. It keeps its old value while the mouse is off the map,
        /// so the preview stays where it was.
        /// </summary>
        private int currentTile;
        private bool shouldPlace;
        [SerializeField] private Mesh brushTileMesh;
        public Color okayColor;
        public Color cantPlaceColor;

        public float buildAudioEventPlayInterval = 0.5f;

        private float _buildAudioEventPlayedTime;

        /// <summary>
        /// Must be called before the mode is enabled, because _Update uses resourceNodePrefab,
        /// brushTileMesh and _propertyBlock without null checks. The mesh is marked dynamic because
        /// its contents are replaced every frame.
        /// </summary>
        public void PrepareMode(ResourceNode resourceNode)
        {
            resourceNodePrefab = resourceNode;

            if (!brushTileMesh)
            {
                brushTileMesh = new Mesh();
                brushTileMesh.MarkDynamic();
            }
            
            if(_propertyBlock == null)
                _propertyBlock = new MaterialPropertyBlock();
        }

        protected override object GetGameAction()
        {
            return null;
        }

        protected override void UpdateInput()
        {
            if (Tile.IsValid(MousePos.tileIndex)) currentTile = MousePos.tileIndex;
            shouldPlace = Input.GetMouseButton(0);

            // Because of the else-if, pressing both buttons in one frame only increases the size.
            // The axis is added afterwards and the sum is clamped. Example: range 3, increase
            // pressed and axis 0.6 (rounds to 1) gives 5, which drops to maxBrushSize if that is
            // smaller.
            if (InputManager.GetButtonDown(brushIncreaseSizeButton))
            {
                brushRange += 1;
            }
            else if (InputManager.GetButtonDown(brushDecreaseSizeButton))
            {
                brushRange -= 1;
            }

            float axisValue = InputManager.GetAxisRaw(brushChangeSizeAxis);
            brushRange += Mathf.RoundToInt(axisValue);
            brushRange = Mathf.Clamp(brushRange, 1, maxBrushSize);
        }

        /// <summary>
        /// A tile is free when the spawner allows this resource there (water allowed only if the
        /// prefab's generation settings say so) and no resource node already occupies it.
        /// </summary>
        private bool IsTileValid(int tile)
        {
            return ManagerBehaviour<ResourceRespawnManager>.instance.resourceSpawner.CanPlaceResource(tile,false, resourceNodePrefab.generation.canSpawnOnWater) && Utils.IsNull(World.ResourceNodes.resourceNodes[tile]);
        }

        MaterialPropertyBlock _propertyBlock;
        
        protected override void _Update()
        {
            Tile.GetCoordinates(currentTile, out var centerX, out var centerY);

            int startX, startY, endX, endY;
            List<int> tilesTmp = ListPool<int>.Get();
            List<int> validTiles = ListPool<int>.Get();
            // The square that bounds the brush circle, from centre minus range to centre plus
            // range on each axis.
            var leftExtent = centerX - brushRange;
            startX = centerX - brushRange;
            startY = centerY - brushRange;
            endX = centerX + brushRange;
            endY = centerY + brushRange;

            // Bounds are clamped to the map's tiles, 0..World.Size - 1, so a brush at the map edge
            // covers a truncated square.
            startX = Mathf.Clamp(leftExtent, 0, World.Size - 1);
            startY = Mathf.Clamp(startY, 0, World.Size - 1);
            endX = Mathf.Clamp(endX, 0, World.Size - 1);
            endY = Mathf.Clamp(endY, 0, World.Size - 1);

            var firstTile = Tile.GetIndex(startX, startY);
            var lastTile = Tile.GetIndex(endX, endY);
            // Fills tilesTmp with every tile in the rectangle between the two corner tiles.
            Tile.GetAllTilesRect(firstTile, lastTile, tilesTmp, null);

            var currentTilePosition = Tile.GetPosition(currentTile);

            // Squared radius, compared against sqrMagnitude so no square root is needed. Example:
            // range 2 gives 4, so a tile centre 1.5 units away (2.25) is inside the brush and one
            // 2.5 units away (6.25) is not.
            float floatBrushRange = brushRange * brushRange;

            List<Vector3> verticesList = ListPool<Vector3>.Get();
            List<Vector3> normalsList = ListPool<Vector3>.Get();
            List<int> triangles = ListPool<int>.Get();

            for (int i = 0; i < tilesTmp.Count; i++)
            {
                int tile = tilesTmp[i];
                var position = Tile.GetPositionTileCenter(tile);

                // The world positions of the tile's four edges become the four vertices of its
                // preview quad.
                TileEdge.GetTileEdges(tile, out var n, out var e, out var s, out var w);

                Vector3 p0 = TileEdge.GetWorldspace(n);
                Vector3 p1 = TileEdge.GetWorldspace(e);
                Vector3 p2 = TileEdge.GetWorldspace(s);
                Vector3 p3 = TileEdge.GetWorldspace(w);

                // This trims the square to a circle. Tiles kept here are inside the brush but are
                // not yet checked for placement; the placement loop checks them with IsTileValid.
                if ((position - currentTilePosition).sqrMagnitude < floatBrushRange)
                {
                    var prevCount = verticesList.Count;

                    verticesList.Add(p0);
                    verticesList.Add(p1);
                    verticesList.Add(p2);
                    verticesList.Add(p3);

                    normalsList.Add(Vector3.up);
                    normalsList.Add(Vector3.up);
                    normalsList.Add(Vector3.up);
                    normalsList.Add(Vector3.up);

                    // The six indices form two triangles over this tile's four vertices. They are
                    // offset by prevCount so they point at the vertices just added rather than
                    // those of earlier tiles.
                    triangles.Add(prevCount + 0);
                    triangles.Add(prevCount + 2);
                    triangles.Add(prevCount + 3);
                    triangles.Add(prevCount + 3);
                    triangles.Add(prevCount + 1);
                    triangles.Add(prevCount + 0);

                    validTiles.Add(tile);
                }
            }

            // The mesh is rebuilt from scratch every frame. The pooled lists can be returned right
            // after, because the Set calls copy their contents into the mesh.
            brushTileMesh.Clear(true);
            brushTileMesh.SetVertices(verticesList);
            brushTileMesh.SetNormals(normalsList);
            brushTileMesh.SetTriangles(triangles,0);
            
            ListPool<Vector3>.Return(verticesList);
            ListPool<Vector3>.Return(normalsList);
            ListPool<int>.Return(triangles);
            ListPool<int>.Return(tilesTmp);

            
            // When the scenario needs permits, a single tile without one turns the whole brush to
            // cantPlaceColor and blocks placement. With no tiles in the brush, the loop never runs
            // and the brush stays okayColor.
            var canPlaceAll = true;
            if (!ManagerBehaviour<ScenarioManager>.instance.CanTerraformWithoutPermit())
            {
                foreach (var tile in validTiles)
                {
                    if (!ManagerBehaviour<PermitManager>.instance.CanTerraformAt(Player.activeActor, tile))
                    {
                        canPlaceAll = false;
                        break;
                    }
                }    
            }
             _propertyBlock.SetColor(Color, canPlaceAll ? okayColor : cantPlaceColor);
             // Graphics.DrawMesh draws only for the current frame, so the preview is issued every
             // frame. It is drawn on layer 8, for the target camera only, tinted through the
             // property block.
             Graphics.DrawMesh(brushTileMesh, Matrix4x4.identity, brushMaterial, 8, ManagerBehaviour<CameraManager>.instance.targetCamera, 0, _propertyBlock);

             if (!canPlaceAll)
             {
                 // Returns before the placement step, so nothing is built while any permit is
                 // missing.
                 SimpleTooltip.OpenTooltip(LocalizedTextTable.instance.missingPermit, ManagerBehaviour<RectTransformMouseTrack>.instance.transform, Vector3.zero, false);
                 return;
             }
             
            // cannot build here when no terraforming permit is there!
            
            SimpleTooltip.CloseTooltip();

            // Placement repeats every frame while the button is held. Tiles filled in earlier
            // frames then fail IsTileValid, which keeps nodes from stacking.
            if (shouldPlace)
            {
                var numPlaced = 0;
                double cost = 0;

                var regionManager = ManagerBehaviour<RegionManager>.instance;
                for (var i = 0; i < validTiles.Count; i++)
                {
                    if (IsTileValid(validTiles[i])) // has to be done a second time since the resource node got created
                    {
                        int tile = validTiles[i];
                        Region region = regionManager.GetRegionByTile(tile);

                        ResourceSite resourceSite = null;
                        // Takes the first site in the tile's region that holds the same resource
                        // and whose centre lies within radius.max of the tile, compared as squared
                        // distances.
                        foreach (var site in region.resourceSites)
                        {
                            if (site.resource == resourceNodePrefab && Tile.DistanceSq(site.center, tile) <
                                (site.radius.max * site.radius.max))
                            {
                                resourceSite = site;
                                break;
                            }
                        }
                        //add resource node to site
                        var node = ResourceNode.Create(resourceNodePrefab, tile);

                        // A node that needs a site joins the matched site. If none matched, a new
                        // site is centred on this tile, given the node, added to the region and
                        // then initialized, in that order.
                        if (node.requiresSite)
                        {
                            if (resourceSite == null)
                            {
                                resourceSite = new ResourceSite(resourceNodePrefab) { center = tile };
                                resourceSite.AddNode(node);
                                
                                region.AddResourceSite(resourceSite);
                                resourceSite.Initialize(region, false);
                            }
                            else
                            {
                                resourceSite.AddNode(node);
                            }
                        }
                        
                        numPlaced++;
                        // Each placed node adds the prefab's build cost, scaled by the player's
                        // terraforming modifier for that node's region.
                        cost += resourceNodePrefab.buildCost * Player.activeActor.modifiers.GetTerraformingCostModifier(region);
                        GameActionPerformedEvent evt = new GameActionPerformedEvent(new ResourceBuiltGameAction(node), Player.activeActor);
                        ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(evt);
                    }
                }
                
                // The whole frame's total moves from the player to the state in one transfer under
                // the construction category.
                ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.activeActor.Get<IMoneyAgent>(), State.instance.Get<IMoneyAgent>(), cost, ManagerBehaviour<MoneyManager>.instance.buildingConstructionCategory);

                if (numPlaced > 0)
                {
                    PlayResourceAudio();
                }
            }
            
            ListPool<int>.Return(validTiles);
        }

        /// <summary>
        /// Plays the prefab's build sound, at most once per buildAudioEventPlayInterval of unscaled
        /// time. Example: at 0.5 s, holding the brush over free tiles plays at most twice a second,
        /// and pausing the game does not change the timing.
        /// </summary>
        void PlayResourceAudio()
        {
            if (!resourceNodePrefab.buildAudioEvent) return;

            if (Time.unscaledTime - _buildAudioEventPlayedTime > buildAudioEventPlayInterval)
            {
                SoundManager.instance.PlayOneShot(resourceNodePrefab.buildAudioEvent, volume: GameOptions.soundEffectsValue);
                _buildAudioEventPlayedTime = Time.unscaledTime;
            }
        }

        /// <summary>
        /// Also closes the missing-permit tooltip, which _Update may have left open.
        /// </summary>
        public override void OnDisable()
        {
            base.OnDisable();
            SimpleTooltip.CloseTooltip();
        }
    }
}
