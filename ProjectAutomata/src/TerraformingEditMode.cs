/*
 * Runs the interactive terraforming tool as a three-phase state machine driven from UpdateInput
 * each frame. In PREVIEW it marks the hovered tile edge; a click moves to SELECTING, where
 * dragging spans a rectangle of edges from a start edge to an end edge. Each frame the selection
 * is turned into a proposed edge-height map by World.Terraforming, priced, checked against
 * networks, blocked tiles, permits and money, and drawn as replacement region meshes plus edge
 * markers. Releasing applies a flatten at once, or in OFFSET mode enters RAISELOWER, where
 * vertical mouse movement sets the height change and a second click applies it. Costs above a
 * threshold first pause for a confirmation popup, and ResetState returns everything to PREVIEW.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace ProjectAutomata
{
    /// <summary>
    /// Terraforming tool.
    /// </summary>
    public class TerraformingEditMode : EditMode
    {
        /// <summary>
        /// Starting point of terraforming rect.
        /// </summary>
        [SerializeField]
        int? _startEdge;

        /// <summary>
        /// Ending point of terraforming rect.
        /// </summary>
        [SerializeField]
        int? _endEdge;

        /// <summary>
        /// Previous starting point, used to track changes since last frame.
        /// </summary>
        [SerializeField]
        int? _prevStartEdge;

        /// <summary>
        /// Previous ending point, used to track changes since last frame.
        /// </summary>
        [SerializeField]
        int? _prevEndEdge;

        /// <summary>
        /// Are the current edge modifications valid?
        /// </summary>
        [SerializeField]
        bool validated;

        /// <summary>
        /// Human-readable reason for validation failure.
        /// </summary>
        [SerializeField]
        string validationFailReason;

        /// <summary>
        /// Current cost of terraforming.
        /// </summary>
        [SerializeField]
        double currentCost;

        /// <summary>
        /// Raise/lower previous vertical offset amount.
        /// </summary>
        [SerializeField]
        int prevHeightOffset;

        /// <summary>
        /// Raise/lower vertical offset amount.
        /// </summary>
        [SerializeField]
        int heightOffset;

        private static TerraformingEditMode _instance;

        [FormerlySerializedAs("sphereMesh")]
        public Mesh edgeSelectionMesh;
        [FormerlySerializedAs("sphereMaterial")]
        public Material edgeSelectionMaterial;

        [FormerlySerializedAs("previewMaterial")]
        public Material regionMaterial;

        public Material waterMaterial;

        public Material blockedMaterial;

        public Texture2D raiseLowerCursor;
        public Texture2D flattenCursor;

        /// <summary>
        /// Terraforming action additional progress per land captured.
        /// </summary>
        public Stat terraformingStat;

        /// <summary>
        /// Overground tiles are stored as transforms, and terraforming must collide with (and destroy) them by default.
        /// This layer represents the mask specialized tile objects (with colliders) exist in, so it's collided with when terraforming.
        /// </summary>
        [UnityEngine.SerializeField]
        private string _terrainCollisionMask = "WorldPerfect";

        public AudioEvent terraformAudioEvent;

        /// <summary>
        /// Uniform scale of every edge marker, used for both the hover marker and the selection
        /// markers.
        /// </summary>
        public float scale = 0.1f;

        /// <summary>
        /// How much money a height unit costs.
        /// </summary>
        public double terraformCostPerHeightUnit = 100;
        /// <summary>
        /// Cost above which Terraform asks for confirmation instead of applying at once, unless the
        /// player has infinite money.
        /// </summary>
        public double notificationThreshold;
        /// <summary>
        /// Its popupClosed event is subscribed in Awake and removed in OnDestroy; OnTerraformPopup
        /// receives the answer.
        /// </summary>
        public ConfirmationPopup confirmationPopup;

        #region Runtime

        /// <summary>
        /// Currently selected terraformed edges.
        /// </summary>
        [Header("Runtime")]
        public TerraformingMode mode;
        /// <summary>
        /// Edge indices inside the current start/end rectangle, rebuilt on each selecting frame.
        /// </summary>
        List<int> selectedEdges = new List<int>();
        /// <summary>
        /// Last proposal that passed validation, mapping edge index to proposed height.
        /// TerraformImmediate applies this map, so a later failing frame leaves the previous valid
        /// proposal in place.
        /// </summary>
        Dictionary<int, byte> _modifiedEdges = new Dictionary<int, byte>();
        /// <summary>
        /// Regions touched by that proposal; previews is indexed in the same order.
        /// </summary>
        List<int> _modifiedRegions = new List<int>();

        /// <summary>
        /// Height limits learned from failed OFFSET validations; ResetState widens them to the full
        /// int range.
        /// </summary>
        private int _minValidHeight;
        private int _maxValidHeight;
        private TerraformingState state = TerraformingState.PREVIEW;
        private int _terrainCollisionMaskIndex;
        /// <summary>
        /// While true the confirmation popup is open: mouse input is ignored and GetMousePosition
        /// returns the frozen position.
        /// </summary>
        bool isPaused;
        Vector3 lastMousePos;
        /// <summary>
        /// Screen position captured when RAISELOWER begins; the height offset is measured from it.
        /// </summary>
        Vector3 raiseLowerStartPos;
        /// <summary>
        /// Pooled per-region height buffers lent out while preview meshes are built.
        /// </summary>
        ObjectPool<byte[]> regionalHeightsArrayPool = new ObjectPool<byte[]>(() => new byte[1089]);
        /// <summary>
        /// Per-tile biome array.
        /// </summary>
        Biome[] regionalBiomeArray;

        /// <summary>
        /// Objects found to block the proposal. They are tinted with blockedMaterial, and
        /// ClearBlockedObjects restores them.
        /// </summary>
        private readonly List<GameObject> _blockingObjects = new List<GameObject>();
        private readonly ReplaceMaterialHelper _replaceMaterial = new ReplaceMaterialHelper();

        /// <summary>
        /// Collection of regions currently shown in preview.
        /// </summary>
        List<RegionPreview> previews = new List<RegionPreview>();

        #endregion

        /// <summary>
        /// Minified reference to the <see cref="TerraformingEditMode"/> which calls the game action.
        /// </summary>
        public static TerraformingEditMode instance
        {
            get
            {
                if (_instance == null)
                {
                    // Found once by scene search and cached until the object is destroyed.
                    _instance = FindObjectOfType<TerraformingEditMode>();
                }
                return _instance;
            }
        }

        #region Handling Inputs

        private void UpdateInputPreview()
        {
            // Check whether we've got a click and switch to the selection mode.
            if (Input.GetMouseButtonDown(0))
            {
                // The start edge is picked on the next SELECTING frame while the button is still
                // held, not here.
                state = TerraformingState.SELECTING;
            }
            else
            {
                Vector3 worldspace = TileEdge.GetWorldspace(GetCurrentTileEdge());
                // Keeps the hover marker visible over submerged terrain: an edge at y 1.0 with
                // water at 2.0 draws at 2.0.
                worldspace.y = Mathf.Max(worldspace.y, World.Water.waterLevel);
                Graphics.DrawMesh(edgeSelectionMesh, Matrix4x4.TRS(worldspace, Quaternion.identity, Vector3.one * scale), edgeSelectionMaterial, gameObject.layer);
            }
        }

        /// <summary>
        /// This is the meat of the terraforming mode.
        /// </summary>
        private void UpdateInputSelecting()
        {
            // The start edge is fixed on the first held frame, and the end edge follows the
            // pointer. When paused or released both keep their last values, so the rectangle stays
            // put.
            if (!isPaused && Input.GetMouseButton(0))
            {
                if (_startEdge == null)
                {
                    _startEdge = GetCurrentTileEdge();
                }
                _endEdge = GetCurrentTileEdge();
            }

            selectedEdges.Clear();
            // Rebuilt from scratch each frame, so shrinking the drag drops edges.
            TileEdge.GetAllEdgesRect(_startEdge.Value, _endEdge.Value, selectedEdges);

            UpdateTerrformingOperationAndPreviews();

            // Finished selecting an area.
            if (Input.GetMouseButtonUp(0))
            {
                // An invalid selection at release is discarded instead of applied.
                if (!validated)
                {
                    ResetState();
                    return;
                }

                if (mode == TerraformingMode.FLATTEN)
                {
                    Terraform();
                }
                else
                {
                    // Every mode other than FLATTEN keeps the rectangle and moves on to picking a
                    // height.
                    StartRaiseLower();
                }
            }
        }

        private void StartRaiseLower()
        {
            // Anchors the screen point the vertical drag is measured from, and zeroes the offsets
            // so the first frame starts at no change.
            raiseLowerStartPos = InputManager.pointerPosition;
            state = TerraformingState.RAISELOWER;
            prevHeightOffset = 0;
            heightOffset = 0;
        }

        private void UpdateRaiseLower()
        {
            Camera cam = Camera.main;

            // Ground plane
            Ray ray = cam.ScreenPointToRay(raiseLowerStartPos);
            Plane plane = new Plane(Vector3.up, Vector3.zero);
            // The distance from the anchor ray to the y=0 plane is reused on the current mouse
            // ray, so both points lie the same distance along their rays and only their heights
            // are compared.
            plane.Raycast(ray, out var intersection);
            float yStart = ray.GetPoint(intersection).y;

            // Work out the vertical offset while keeping the X and Z constant.
            Ray mouseRay = cam.ScreenPointToRay(GetMousePosition());
            float yEnd = mouseRay.GetPoint(intersection).y;
            // The cast truncates toward zero: a rise of 2.6 levels gives 2, and a drop of 2.6
            // gives -2.
            heightOffset = (int)((yEnd - yStart) / World.Height.levelHeight);

            UpdateTerrformingOperationAndPreviews();

            // A fresh click, not the drag release, confirms the height. It is ignored while
            // validation fails or the popup is open.
            if (validated && Input.GetMouseButtonDown(0) && !isPaused)
            {
                Terraform();
            }
        }

        #endregion

        /// <seealso cref="TerraformingEditMode._modifiedEdges"/>
        /// <seealso cref="TerraformingEditMode._modifiedRegions"/>
        /// <seealso cref="TerraformingEditMode.validated"/>
        private void UpdateTerrformingOperationAndPreviews()
        {
            // Pooled buffers receive this frame's candidate proposal; they are copied into the
            // fields only when valid and are returned at the end.
            Dictionary<int, byte> modifiedEdges = DictionaryPool<int, byte>.Get();
            List<int> modifiedRegions = ListPool<int>.Get();
            int heightLevel = GetHeightLevel();
            // Clamps to the heights just short of those last known to fail, so dragging past a
            // limit keeps the last valid height instead of flickering.
            heightLevel = Mathf.Clamp(heightLevel, _minValidHeight, _maxValidHeight);
            // On failure the previous preview, markers and tints stay as they were; only the
            // tooltip changes.
            if (!World.Terraforming.PrepareTerraformingOperation(selectedEdges, heightLevel, mode, modifiedEdges, modifiedRegions))
            {
                validated = false;
                validationFailReason = LocalizedTextTable.instance.cannotTerraform;
            }
            else
            {
                // Restoring materials and clearing the list before Validate ensures that only
                // objects blocking this frame's proposal get tinted.
                ClearBlockedObjects();

                // Must run before Validate, which checks currentCost against the player's funds.
                UpdateCost(modifiedEdges);
                validated = Validate(out validationFailReason, modifiedEdges, heightLevel);
                if (validated) // Only apply the proposed change if the world state is valid.
                {
                    _modifiedEdges.Clear();
                    _modifiedRegions.Clear();
                    for (int i = 0; i < modifiedRegions.Count; i++)
                    {
                        _modifiedRegions.Add(modifiedRegions[i]);
                    }

                    foreach (var kvp in modifiedEdges)
                    {
                        _modifiedEdges.Add(kvp.Key, kvp.Value);
                    }
                }

                // New meshes are built only when the rectangle or offset changed since the last
                // successful frame; otherwise the cached meshes are redrawn. In FLATTEN mode
                // heightOffset stays 0.
                UpdateRegionPreview(
                    _prevStartEdge == null ||
                    _prevEndEdge == null ||
                    _startEdge.Value != _prevStartEdge ||
                    _endEdge.Value != _prevEndEdge ||
                    prevHeightOffset != heightOffset // These two require re-creating the preview mesh.
                );

                foreach (GameObject blockingObject in _blockingObjects)
                {
                    _replaceMaterial.ReplaceMaterial(blockingObject, blockedMaterial);
                }


                // Stored only on the success path, so comparisons are always against the last
                // frame whose preview was built.
                _prevStartEdge = _startEdge;
                _prevEndEdge = _endEdge;
                prevHeightOffset = heightOffset;

                RenderSelection();
            }

            UpdateTooltip();

            DictionaryPool<int, byte>.Return(modifiedEdges);
            ListPool<int>.Return(modifiedRegions);
        }

        private void OnTerraformPopup(bool terraform)
        {
            if (terraform)
            {
                // Even after a confirmation, nothing is applied when the stored proposal is empty;
                // state resets and input resumes either way.
                if (_modifiedEdges.Count > 0)
                {
                    TerraformImmediate(_modifiedEdges, currentCost);
                }
            }

            ResetState();
            isPaused = false;
        }

        /// <summary>
        /// Execute the terraforming operation.
        /// </summary>
        private void Terraform()
        {
            // Players with infinite money never see the confirmation. Otherwise a cost strictly
            // above the threshold pauses input, shows the popup at the current edge, and leaves
            // the work to OnTerraformPopup.
            if (!Player.activeActor.money.infiniteMoney &&
                currentCost > notificationThreshold)
            {
                isPaused = true;
                // The cost shown is truncated to an int, so 1234.9 displays as 1234.
                confirmationPopup.Show(this, TileEdge.GetWorldspace(GetCurrentTileEdge()), (int)currentCost);
                return;
            }

            TerraformImmediate(_modifiedEdges, currentCost);
        }

        private void TerraformImmediate(Dictionary<int, byte> modifiedEdges, double cost)
        {
            World.Terraforming.Terraform(modifiedEdges);
            // Moves the cost from the player's money agent to the State's, under the building
            // construction category.
            MoneyManager.instance.EasyMoneySend(
                Player.activeActor.Get<IMoneyAgent>(), State.instance.Get<IMoneyAgent>(),
                cost, MoneyManager.instance.buildingConstructionCategory
            );
            terraformingStat.SetValue(1f);
            ResetState();
            if (terraformAudioEvent)
            {
                SoundManager.instance.PlayOneShot(terraformAudioEvent, null, GameOptions.soundEffectsValue, 0);
            }
        }

        /// <param name="edges">Edges to update cost for.</param>
        private void UpdateCost(Dictionary<int, byte> edges)
        {
            RegionManager regions = RegionManager.instance;
            currentCost = 0;
            foreach (var kvp in edges)
            {
                int edge = kvp.Key;
                byte proposedHeight = kvp.Value;
                byte height = World.Height.GetEdgeHeight(edge);
                // The edge's coordinates are turned into a tile index; edges that map to an
                // invalid tile add nothing.
                TileEdge.GetCoordinates(edge, out int x, out int y);
                int tile = Tile.GetIndex(x, y);
                // No cost for invalid tiles.
                if (Tile.IsValid(tile))
                {
                    Region region = regions.GetRegionByTile(tile);
                    // Example: an edge going from height 5 to 2, with cost per unit 100 and a
                    // region modifier of 1.5, adds 3 × 100 × 1.5 = 450. Lowering and raising cost
                    // the same.
                    int heightChange = Mathf.Abs(height - proposedHeight);
                    currentCost += heightChange * terraformCostPerHeightUnit * Player.activeActor.modifiers.GetTerraformingCostModifier(region);
                }
            }
        }

        /// <param name="reason">Human-readable reason for validation failure.</param>
        private bool Validate(out string reason, Dictionary<int, byte> _modifiedEdges, int height)
        {
            // The _modifiedEdges parameter is the candidate proposal and hides the field of the
            // same name. The height argument is used only to record OFFSET limits.
            reason = null;

            // Validate tiles.
            HashSet<int> tiles = HashSetPool<int>.Get();
            foreach (var kvp in _modifiedEdges)
            {
                // Collects every tile touching any proposed edge into one set, so a tile shared by
                // several edges is checked once.
                TileEdge.GetTilesOnEdge(kvp.Key, tiles);
            }

            bool success = true;
            foreach (int tile in tiles)
            {
                // Check if any "spline" connectivity networks are using this tile.
                foreach (ConnectivityNetwork target in ConnectivityNetworkManager.instance.networks.Values)
                {
                    if (target == null ||
                        target.realityLayer == null)
                    {
                        continue;
                    }

                    ConnectivityNetworkLayer layer = target.realityLayer;
                    GameObject visualization = layer.viz.GetVisualization(tile);
                    // The break leaves only the network loop; the tile loop goes on, so every tile
                    // with a network visualization is collected. Block and permit checks stop
                    // after the first failure.
                    if (visualization)
                    {
                        _blockingObjects.Add(visualization);

                        reason = LocalizedTextTable.instance.terraformingBlocked;
                        success = false;
                        break;
                    }
                }

                if (success)
                {
                    if (World.Block.IsBlocked(tile, BlockReason.CantTerraform))
                    {
                        reason = LocalizedTextTable.instance.terraformingBlocked;
                        success = false;
                        CollectBlockingObject(tile);
                    }

                    // A permit is needed only when the scenario does not allow terraforming
                    // without one.
                    if (success &&
                        !PermitManager.instance.CanTerraformAt(Player.activeActor, tile) &&
                        !ScenarioManager.instance.CanTerraformWithoutPermit())
                    {
                        reason = LocalizedTextTable.instance.missingPermit;
                        success = false;
                    }
                }
            }
            HashSetPool<int>.Return(tiles);

            // Validate money.
            if (success)
            {
                // Affordability is checked when bankruptcy is on or when there are no scenario
                // parameters; otherwise spending past zero is allowed.
                if (ScenarioManager.instance.scenarioParameters?.bankruptcy ?? true)
                {
                    if (!Player.activeActor.Get<IMoneyAgent>().CanPayWithoutGoingNegative(currentCost))
                    {
                        reason = LocalizedTextTable.instance.cannotAfford;
                        success = false;
                    }
                }
            }

            // Record the max or min height.
            if (!success && mode == TerraformingMode.OFFSET)
            {
                // The height just short of a failing offset becomes the new limit: positive heights
                // cap the maximum, negative ones raise the minimum, and the clamp in
                // UpdateTerrformingOperationAndPreviews then avoids the failing offset.
                if (height > 0)
                {
                    // Example: a failure at offset 3 sets the maximum to 2, so dragging to 5 then
                    // clamps to 2. A height of 0 leaves both limits unchanged.
                    _maxValidHeight = height - 1;
                }
                else if (height < 0)
                {
                    _minValidHeight = height + 1;
                }
            }

            return success;
        }

        private void ClearBlockedObjects()
        {
            // Restores original materials before forgetting the objects; clearing the list alone
            // would leave them tinted.
            _replaceMaterial.RestoreAll();
            _blockingObjects.Clear();
        }

        /// <summary>
        /// Finds the object blocking us from terraforming the tile and stores it in <see cref="_blockingObjects"/>.
        /// </summary>
        /// <param name="tile">Tile index.</param>
        private void CollectBlockingObject(int tile)
        {
            // Checks buildings first, then resource nodes, then network visualizations, and stores
            // only the first one found. A tile matching none logs an error.
            BlockReason block = World.instance.block.blocked[tile];

            if ((block & BlockReason.Building) != 0)
            {
                _blockingObjects.Add(BuildingManager.instance.GetBuilding(tile).gameObject);
                return;
            }

            if ((block & BlockReason.ResourceNode) != 0)
            {
                _blockingObjects.Add(World.instance.resourceNodes.resourceNodes[tile].gameObject);
                return;
            }

            foreach (ConnectivityNetwork target in ConnectivityNetworkManager.instance.networks.Values)
            {
                if (target == null ||
                    target.realityLayer == null)
                {
                    continue;
                }

                ConnectivityNetworkLayer layer = target.realityLayer;
                GameObject visualization = layer.viz.GetVisualization(tile);
                if (visualization)
                {
                    _blockingObjects.Add(visualization);
                    return;
                }
            }

            Debug.LogError($"Cannot find blocking object at {tile}.");
        }

        private int GetHeightLevel()
        {
            // The difference in heights.
            int heightLevel = 0;
            // FLATTEN targets the start edge's current height, so every edge in the rectangle
            // moves to it. OFFSET yields the relative heightOffset, and any other mode gives 0.
            switch (mode)
            {
                case TerraformingMode.FLATTEN:
                    heightLevel = World.Height.GetEdgeHeight(_startEdge.Value);
                    break;
                case TerraformingMode.OFFSET:
                    heightLevel = heightOffset;
                    break;
            }

            return heightLevel;
        }

        private float GetWorldspaceHeightAt(int edge)
        {
            // A proposed height takes precedence over the current one, so markers sit on the
            // previewed surface.
            if (!_modifiedEdges.TryGetValue(edge, out byte height))
            {
                height = World.Height.GetEdgeHeight(edge);
            }

            return height * World.Height.levelHeight;
        }

        /// <summary>
        /// Show the preview location.
        /// </summary>
        private void RenderSelection()
        {
            if (selectedEdges == null ||
                selectedEdges.Count == 0)
            {
                return;
            }

            // A fresh block each call: red when invalid, otherwise the material's own color.
            MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
            if (!validated)
            {
                propertyBlock.SetColor("_Color", Color.red);
            }

            List<Matrix4x4> matrices = ListPool<Matrix4x4>.Get();
            for (int i = 0; i < selectedEdges.Count; i++)
            {
                Vector3 position = TileEdge.GetWorldspace(selectedEdges[i]);
                position.y = GetWorldspaceHeightAt(selectedEdges[i]);
                position.y = Mathf.Max(position.y, World.Water.waterLevel);

                matrices.Add(Matrix4x4.TRS(position, Quaternion.identity, Vector3.one * scale));
                // DrawMeshInstanced accepts at most 1023 instances per call, so the buffer is
                // flushed whenever it fills and once more for the remainder; 2500 edges draw as
                // 1023, 1023 and 454.
                if (matrices.Count >= 1023)
                {
                    _FlushSelectionRenderBuffer(matrices, propertyBlock);
                }
            }

            _FlushSelectionRenderBuffer(matrices, propertyBlock);

            ListPool<Matrix4x4>.Return(matrices);
        }

        private void _FlushSelectionRenderBuffer(List<Matrix4x4> matrices, MaterialPropertyBlock propertyBlock)
        {
            Graphics.DrawMeshInstanced(edgeSelectionMesh, 0, edgeSelectionMaterial, matrices, propertyBlock);
            // Clearing after drawing lets the same list fill the next batch.
            matrices.Clear();
        }

        private void UpdateRegionPreview(bool regenerate)
        {
            if (regionalBiomeArray == null)
            {
                // Allocated once and then refilled for every region's biomes.
                regionalBiomeArray = new Biome[1089];
            }

            int rx, ry;

            // Only create new region preview on release or if there's a change to the preview rect.
            if (regenerate || previews.Count != _modifiedRegions.Count)
            {
                // Destroy regions.
                for (int i = 0; i < previews.Count; i++)
                {
                    // Meshes are destroyed explicitly, since dropping the references does not free
                    // them.
                    Destroy(previews[i].regionMesh);
                    Destroy(previews[i].waterMesh);
                }

                previews.Clear();

                // Create new regions from scratch.
                Dictionary<int, byte[]> regionalHeightArrays = DictionaryPool<int, byte[]>.Get();
                List<int> regionalMaskVertices = ListPool<int>.Get();

                // Collect the original height values per region.
                for (int i = 0; i < _modifiedRegions.Count; i++)
                {
                    int region = _modifiedRegions[i];
                    Tile.GetRegionCoordinates(region, out rx, out ry);

                    // Get the original height values.
                    byte[] regionalHeights = regionalHeightsArrayPool.Get();
                    // Each region's original heights are copied into a pooled buffer keyed by
                    // region, then handed with the proposed edges to TerraformPreview before
                    // meshing.
                    World.Height.GetRegionHeights(rx, ry, regionalHeights);
                    regionalHeightArrays.Add(region, regionalHeights);
                }

                World.Terraforming.TerraformPreview(regionalHeightArrays, _modifiedEdges);

                for (int i = 0; i < _modifiedRegions.Count; i++)
                {
                    int region = _modifiedRegions[i];
                    Tile.GetRegionCoordinates(region, out rx, out ry);

                    Mesh regionMesh = World.Visuals.meshGenerator.Create(
                        regionalHeightArrays[region],
                        World.Biomes.GetRegionBiomes(rx, ry, regionalBiomeArray),
                        regionalMaskVertices
                    );
                    regionalHeightsArrayPool.Return(regionalHeightArrays[region]);

                    // The biome array filled for the land mesh above is reused for this region's
                    // water mesh.
                    Mesh waterMesh = World.Visuals.meshGenerator.Create(
                        regionalHeightArrays[region],
                        regionalBiomeArray,
                        regionalMaskVertices,
                        World.Water.waterLevel, true
                    );

                    previews.Add(new RegionPreview(regionMesh, waterMesh));
                }

                ListPool<int>.Return(regionalMaskVertices);
                DictionaryPool<int, byte[]>.Return(regionalHeightArrays);
            }

            // Redraw meshes.
            for (int i = 0; i < _modifiedRegions.Count; i++)
            {
                RegionPreview preview = previews[i];
                Tile.GetRegionCoordinates(_modifiedRegions[i], out rx, out ry);

                // Hides the real region so only the preview shows. UpdateInput makes every region
                // visible at the start of each frame, so regions dropped from the proposal
                // reappear.
                World.Visuals.SetRegionRenderVisibility(rx, ry, false);

                // Region origin: rx 2 and ry 1 give (63.5, 0, 31.5).
                Vector3 position = new Vector3(rx * 32 - 0.5f, 0, ry * 32 - 0.5f);
                Graphics.DrawMesh(preview.regionMesh,
                    Matrix4x4.TRS(position, Quaternion.identity, Vector3.one),
                    regionMaterial, (int)LayerMasks.Preview
                );
                Graphics.DrawMesh(preview.waterMesh,
                    Matrix4x4.TRS(position, Quaternion.identity, Vector3.one),
                    waterMaterial, (int)LayerMasks.Preview
                );
            }
        }

        private void UpdateTooltip()
        {
            if (!validated)
            {
                // While invalid, the failure reason replaces the size and cost text.
                SimpleTooltip.OpenTooltip(validationFailReason, RectTransformMouseTrack.instance.transform, Vector3.zero);
                return;
            }

            if (_startEdge.HasValue &&
                _endEdge.HasValue)
            {
                TileEdge.GetCoordinates(_startEdge.Value, out int startX, out int startY);
                TileEdge.GetCoordinates(_endEdge.Value, out int endX, out int endY);
                // Sizes are edge-coordinate differences: start (2,3) and end (6,1) show "4 x 2",
                // followed by the height level and the cost with group separators and no decimals.
                int width = Mathf.Abs(startX - endX);
                int height = Mathf.Abs(startY - endY);
                SimpleTooltip.OpenTooltip($"{width} x {height} x {GetHeightLevel()} - ${currentCost:N0}", RectTransformMouseTrack.instance.transform, Vector3.zero);
            }
        }

        private void ResetState()
        {
            // Closes the popup only when this tool opened it.
            if (confirmationPopup.visible &&
                confirmationPopup.context == this)
            {
                confirmationPopup.Cancel();
            }

            state = TerraformingState.PREVIEW;
            _startEdge = null;
            _endEdge = null;

            _prevStartEdge = null;
            _prevEndEdge = null;

            selectedEdges.Clear();
            prevHeightOffset = 0;
            heightOffset = 0;

            _modifiedEdges.Clear();
            _modifiedRegions.Clear();

            // A full int range means the clamp has no effect until a failed OFFSET validation
            // narrows it.
            _minValidHeight = int.MinValue;
            _maxValidHeight = int.MaxValue;


            // Undoes the region hiding done by the preview.
            World.Visuals.SetAllRegionRenderVisibility(true);
            SimpleTooltip.CloseTooltip();
        }

        private static readonly Direction[] edgeDirs = new Direction[]
        {
            Direction.SouthEast,
            Direction.NorthWest,
            Direction.SouthWest,
            Direction.NorthEast,
        };

        /// <summary>
        /// Picks the edge of the hovered tile nearest to the mouse ray. The cross product of the
        /// ray's unit direction and the vector to an edge has a length equal to that edge's
        /// distance from the ray, so the smallest squared length marks the nearest edge.
        /// </summary>
        private int GetCurrentTileEdge()
        {
            Ray ray = Camera.main.ScreenPointToRay(GetMousePosition());

            // Get the edges of the current tile.
            int tileX = Mathf.Clamp(MousePos.tileX, 0, World.Size - 1);
            int tileY = Mathf.Clamp(MousePos.tileY, 0, World.Size - 1);
            List<int> edges = ListPool<int>.Get();
            TileEdge.GetTileEdges(Tile.GetIndex(tileX, tileY), edges);

            int minIndex = -1;
            float minDist = float.MaxValue;
            for (int i = 0; i < edges.Count; i++)
            {
                Vector3 worldEdgePosition = TileEdge.GetWorldspace(edges[i]);

                // If the distance is smaller, use this edge for the time being.
                Vector3 cross = Vector3.Cross(ray.direction, worldEdgePosition - ray.origin);
                float distSq = cross.sqrMagnitude;
                if (minDist > distSq)
                {
                    minIndex = i;
                    minDist = distSq;
                }
            }

            int retVal = edges[minIndex];
            ListPool<int>.Return(edges);

            return retVal;
        }

        private Vector3 GetMousePosition()
        {
            if (isPaused)
            {
                return lastMousePos;
            }

            // Stores the live pointer position so it can be replayed while paused.
            return lastMousePos = InputManager.pointerPosition;
        }

        #region Lifecycle

        protected override bool updateIfPointerOverUI
        {
            get
            {
                // True keeps the tool updating while the pointer is over UI.
                return true;
            }
        }

        public override void OnDestroy()
        {
            confirmationPopup.popupClosed -= OnTerraformPopup;
            base.OnDestroy();
        }

        public override void OnEnable()
        {
            // The cursor is picked from the mode before base.OnEnable, then ResetState starts from
            // a clean PREVIEW.
            customCursor = mode == TerraformingMode.FLATTEN ? flattenCursor : raiseLowerCursor;
            base.OnEnable();

            ResetState();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            ResetState();
            // ResetState does not restore tinted materials, so that is done here as well.
            ClearBlockedObjects();
        }

        public override void StopMode()
        {
            // While a selection or height pick is active, the first stop request only cancels it;
            // a second request ends the mode.
            if (state != TerraformingState.PREVIEW)
            {
                ResetState();
                return;
            }
            base.StopMode();
        }

        protected override void Awake()
        {
            base.Awake();
            _terrainCollisionMaskIndex = LayerMask.GetMask(_terrainCollisionMask);
            confirmationPopup.popupClosed += OnTerraformPopup;
        }

        protected override object GetGameAction()
        {
            return null;
        }

        protected override void UpdateInput()
        {
            // Everything is made visible before dispatch; UpdateRegionPreview hides the previewed
            // regions again in the same frame.
            World.Visuals.SetAllRegionRenderVisibility(true);
            switch (state)
            {
                case TerraformingState.PREVIEW:
                    UpdateInputPreview();
                    break;
                case TerraformingState.SELECTING:
                    UpdateInputSelecting();
                    break;
                case TerraformingState.RAISELOWER:
                    UpdateRaiseLower();
                    break;
            }
        }

        /// <seealso cref="UnityEngine.MonoBehaviour.Update" />
        protected override void _Update()
        {
        }

        #endregion Unity API

        /// <summary>
        /// Preview meshes of a single region.
        /// </summary>
        private struct RegionPreview
        {
            /// <summary>
            /// Meshes created by this tool; UpdateRegionPreview destroys them before rebuilding.
            /// </summary>
            public Mesh regionMesh;
            public Mesh waterMesh;

            public RegionPreview(Mesh regionMesh, Mesh waterMesh)
            {
                this.regionMesh = regionMesh;
                this.waterMesh = waterMesh;
            }
        }

        private enum TerraformingState
        {
            PREVIEW = 0,
            SELECTING = 1,
            RAISELOWER = 2,
            PAUSED = 3,
        }
    }
}
