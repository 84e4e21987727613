/*
 * Places a chosen building prefab on the tile grid under the pointer. Prepare sets the prefab, an
 * optional built callback and a hub building, and StartMode creates a floating visualization and a
 * tile highlight mesh. Each frame UpdateInput reads the pointer tile and rotation and refills
 * _affectedIndices from the prefab's topology; that list drives Validate, the highlight mesh, the
 * connection-tile preview, the visual's height and the UI anchor. Finish only starts a falling
 * animation, and when the visual lands _Finish creates the building, charges its cost and fires
 * callbacks and events. It then stops the mode, hands off to module building on a hub, or keeps
 * placing. StopMode tears the visuals down and clears the prefab and hub, and Update does nothing
 * until a prefab is set again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    // This build mode works thanks to a Game Object system buildings are placed on
    public class BuildBuildingMode : BuildMode, IInputButtonBlockHandler
    {
        /// <summary>
        /// Network layer name used to preview connection tiles; both the preview update and
        /// StopMode look layers up by this name and skip any network that has no such layer.
        /// </summary>
        public string connectivityTilesPreviewLayer = "BuildingConnectionsPreview";

        /// <summary>
        /// The rotate button steps the rotation down by one, the axis steps it by the sign of its
        /// value, and holding keepBuildingButton when a placement lands keeps the mode running.
        /// </summary>
        [Header("Config")]
        [SerializeField, GameDataObjectProperty(typeof(InputButton))] 
        private InputButton _rotateButton;
        [SerializeField, GameDataObjectProperty(typeof(InputButton))] 
        private InputButton rotateBuildingAxis;
        [SerializeField, GameDataObjectProperty(typeof(InputButton))] 
        private InputButton keepBuildingButton;
        /// <summary>
        /// The visualization hovers this far above the highest affected tile or the water level,
        /// and the falling animation lowers it by exactly this amount.
        /// </summary>
        public float heightOffset = 1f;
        /// <summary>
        /// Lerp factor per unscaled second: at 7 and a 1/60 s frame, each frame covers about 0.117
        /// of the remaining distance, so the fall eases out until it is within 0.01.
        /// </summary>
        public float fallingSpeed = 7f;
        
        // framework
        private static BuildBuildingMode _instance;
        public static BuildBuildingMode instance {
            get {
                // Falls back to a scene search when Awake has not yet stored the instance.
                if (_instance == null) {
                    _instance = FindObjectOfType<BuildBuildingMode>();
                }
                return _instance;
            }
        }

        // visuals
        public Material holoMaterial;
        /// <summary>
        /// Tint of the holo material instance, chosen from the valid flag passed to UpdatePreview.
        /// </summary>
        public Color okayColor;
        public Color errorColor;
        /// <summary>
        /// Three prompt variants; when the pointer is not over UI, UpdateUi activates exactly one
        /// of them, and all three share one screen position.
        /// </summary>
        public GameObject ui;
        public GameObject uiRotateOnly;
        public GameObject uiWithModules;
        /// <summary>
        /// Copied onto the SpringInertia added to the visualization in InitVisualization.
        /// </summary>
        public Vector3 springDamping;
        public Vector3 springStiffness;
        public float inertiaStrength;
        
        // runtime state
        List<int> _affectedIndices = new List<int>();
        /// <summary>
        /// Holds the hub building and the recipe to preselect; StopMode clears both.
        /// </summary>
        public PlacementContext context { get; } = new PlacementContext();
        /// <summary>
        /// While true, Update only advances the fall, UpdateInput does nothing and StopMode returns
        /// early.
        /// </summary>
        bool isCurrentlyAnimatingFalling = false;

        [Header("RUNTIME DEBUG")] public GameObject currentVisual;
        public GameObject currentHolo;
        public Building currentPrefab;
        public Direction rotation;
        /// <summary>
        /// When set, Prepare ignores any other prefab.
        /// </summary>
        public Building onlyAllowedBuilding;

        /// <summary>
        /// Raised in _Finish after the building is created and its recipe chosen, before the cost
        /// is charged.
        /// </summary>
        public event Action<Building> OnSomethingWasBuilt;
    
        /// <summary>
        /// Per-instance copy of holoMaterial made in Awake, so tinting never changes the shared
        /// asset; destroyed in OnDestroy.
        /// </summary>
        Material holoMaterialInstance;
        Mesh holoMesh;

        /// <summary>
        /// Set by Prepare and invoked with the new building after each placement.
        /// </summary>
        Action<Building> builtCallback;

        /// <summary>
        /// Found among the visualization's children in StartMode; when absent, Validate only checks
        /// tile bounds.
        /// </summary>
        BuildingPlacementValidator _placementValidator;
        /// <summary>
        /// Copied from the pointer in UpdateInput; because UpdateInput returns early during the
        /// fall, _Finish builds at the tile where Finish was called.
        /// </summary>
        int _tileX;
        int _tileY;
        int _tileIndex;

        object _currentGameAction;

        public void PrepareAndStart(Building prefab, Action<Building> builtCallback = null, GameObject context = null)
        {
            // A running mode stops before the new prefab is set: StartMode's restart would clear it.
            StopModeIfRunning();
            Prepare(prefab, builtCallback, context);
            // Prepare returns early when onlyAllowedBuilding rejects the prefab; then the mode is
            // not started.
            if (currentPrefab != prefab) return;
            StartMode();
        }

        /// <summary>
        /// Starts directly after the name lookup, without the stop-first and acceptance checks
        /// PrepareAndStart makes.
        /// </summary>
        public void PrepareFromStringAndStart(string building)
        {
            PrepareFromString(building);
            StartMode();
        }

        public void PrepareFromString(string building)
        {
            Prepare(GameData.instance.GetAsset<Building>(building));
        }

        /// <summary>
        /// Records the prefab, callback and hub and picks a default rotation; StartMode must follow
        /// for anything to appear.
        /// </summary>
        public void Prepare(Building prefab, Action<Building> builtCallback = null, GameObject context = null)
        {
            // Thrown explicitly so a missing prefab fails here rather than later in StartMode.
            if (prefab == null) throw new NullReferenceException("Cannot start building with null as prefab");
            // Returns before the context, prefab or callback are touched, so earlier state is
            // kept.
            if (onlyAllowedBuilding != null && prefab != onlyAllowedBuilding) return;

            // Null when no context object is given or it has no Building component.
            this.context.hub = context?.GetComponent<Building>();
            if (this.context.hub != null) this.context.hub.SendMessage("OnStartBuildingInBuildMode", SendMessageOptions.DontRequireReceiver);
            
            currentPrefab = prefab;
            this.builtCallback = builtCallback;
            // For a non-module prefab with a connection on the "Road" network, rotation becomes
            // the direction of the turn that carries that connection's facing onto North's facing;
            // otherwise the previous rotation is kept.
            if (!currentPrefab.module && currentPrefab.connectionManager)
            {
                var connection = currentPrefab.connectionManager.connections.FirstOrDefault(c => c.network == "Road");
                if (connection != null)
                {
                    var a = Tile.GetRotation(connection.direction) * Vector3.forward;
                    var b = Tile.GetRotation(Direction.North) * Vector3.forward;
                    rotation = (Direction)Tile.GetDirection(Quaternion.FromToRotation(a, b));
                }
            }
        }

        /// <summary>
        /// The visual is created facing South; _UpdatePreview later turns its yaw toward the chosen
        /// rotation. The holo is a separate object whose dynamic mesh UpdateHolo rewrites each
        /// preview.
        /// </summary>
        protected virtual void InitVisualization()
        {
            currentVisual = Building.CreateTemporaryVisualization(currentPrefab, Direction.South);
            
            currentHolo = new GameObject("BuildingHolo");
            var meshFilter = currentHolo.AddComponent<MeshFilter>();
            var meshRenderer = currentHolo.AddComponent<MeshRenderer>();
            
            holoMesh = new Mesh();
            holoMesh.MarkDynamic();
            meshFilter.sharedMesh = holoMesh;
            meshRenderer.sharedMaterial = holoMaterialInstance;

            var inertia = currentVisual.AddComponent<SpringInertia>();
            inertia.stiffness = springStiffness;
            inertia.damping = springDamping;
            inertia.inertiaStrength = inertiaStrength;
        }

        /// <summary>
        /// Runs once the fall has landed. Order matters: StopMode clears context.hub and
        /// currentPrefab, so every hub lookup and OpenContextUI call below happens before the
        /// StopMode in its branch.
        /// </summary>
        void _Finish()
        {
            Building building = null;
            ModuleOwner moduleOwner = null;
            // Will-be-built receivers on the prefab learn the tile, rotation and actor before the
            // instance exists.
            Utils.Invoke<Building, IBuildingWillBeBuiltCallbackReceiver>(currentPrefab, (x, y) => x.OnWillBeBuilt(Player.activeActor, y, _tileX, _tileY, rotation));
            
            // When the prefab has an owner override, it picks the owner from the tile, rotation,
            // hub and active actor; otherwise the active actor owns the building.
            var ownerOverride = currentPrefab.GetComponent<IBuildingPlacementOwnerOverride>();

            building = Building.Create(currentPrefab, _tileX, _tileY, rotation,
                ownerOverride == null
                    ? Player.activeActor
                    : ownerOverride.OverrideOwner(currentPrefab, _tileX, _tileY, rotation, context.hub?.gameObject, Player.activeActor),
                context.hub?.gameObject);

            SelectStartingRecipe(building);

            // Camera shake is skipped for modules.
            if (currentPrefab.GetComponent<Module>() == null)
            {
                ManagerBehaviour<CameraManager>.instance.activeMode.Shake(Vector2.up);
            }

            // Analytics only count buildings that the active actor ends up owning.
            if (building.buildingOwner == Player.activeActor && CachedManagerBehaviour<AnalyticsManager>.instance)
            {
                CachedManagerBehaviour<AnalyticsManager>.instance.BuidingConstructed(building);
                if (building.category.IsInCategory(CachedManagerBehaviour<AnalyticsManager>.instance.carFacilityCategory))
                {
                    CachedManagerBehaviour<AnalyticsManager>.instance.CarFactoryConstructed(building);
                }
            }

            OnSomethingWasBuilt?.Invoke(building);
            
            PlayPlacementVisualEffect(building);
            
            // Cost is taken from the active actor's money agent and sent to the State agent,
            // tagged as construction, at the building's position.
            var cost = GetBuildCost();
            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(Player.activeActor.Get<IMoneyAgent>(), State.instance.Get<IMoneyAgent>(), cost, ManagerBehaviour<MoneyManager>.instance.buildingConstructionCategory, 
                building.transform.position);

            PlayPlacementClip(building);

            // Built receivers on the new instance run before the caller's callback.
            Utils.Invoke<Building, IBuildingBuiltCallbackReceiver>(building, (x, y) => x.OnBuilt(y));

            builtCallback?.Invoke(building);

            // in case we built a building owner
            moduleOwner = building.GetComponent<ModuleOwner>();
            
            // continue building if the keep building button is being pressed
            var buildInfo = currentPrefab.GetComponent<IBuildModeInfo>();
            // Placement continues only while the keep button is held, the prefab allows duplicates
            // and no tutorial is active.
            var canContinueAfterBuild = InputManager.GetButton(keepBuildingButton)
                                        && (buildInfo == null || buildInfo.CanBeDuplicated()) && !ManagerBehaviour<TutorialManager>.instance.isTutorialActive;

            // A newly built module owner either starts its own module building or opens the hub's
            // context UI; either way this mode stops.
            if (moduleOwner != null) {
                if (moduleOwner.canBuildModules) {
                    StopMode();
                    moduleOwner.StartBuildNode();
                } else {
                    OpenContextUI();
                    StopMode();
                }
            } else {
                bool hasContext = context.hub != null;
                if (hasContext) {
                    var hub = context.hub?.moduleOwner;
                    // If the hub can take modules, building returns to it instead of continuing
                    // here.
                    if (hub != null && hub.canBuildModules) {
                        StopMode();
                        hub.StartBuildNode();
                    } else if (canContinueAfterBuild) {
                        // The hub's prefab is read before StopMode clears context.hub, and the
                        // mode then restarts with that prefab rather than the one just placed.
                        var p = context.hub ? context.hub.GetComponent<Building>().prefab : null;
                        StopMode();
                        if (p) {
                            PrepareAndStart(p);
                        }
                    } else {
                        OpenContextUI();
                        StopMode();
                    }
                } else {
                    // Without a hub and with continuation allowed, the mode stays running with the
                    // same prefab and rotation.
                    if (!canContinueAfterBuild) {
                        StopMode();
                    }
                }
            }

            // Dispatched after the mode decision, carrying the built instance and the tiles it
            // covers.
            var action = new BuildingPlacedGameAction(building, _affectedIndices);
            NotifyGameActionPerformed(action);
        }

        /// <summary>
        /// The preset recipe is applied only if the building has a RecipeUser offering it and the
        /// active actor has unlocked it; otherwise the building keeps its default recipe.
        /// </summary>
        void SelectStartingRecipe(Building building)
        {
            if (context.recipeToSelectAtStart != null)
            {
                var recipeToSelect = context.recipeToSelectAtStart;
                RecipeUser recipeUser = building.GetComponent<RecipeUser>();

                if (recipeUser && recipeUser.availableRecipes.Contains(recipeToSelect) && Player.activeActor.techTree.IsRecipeUnlocked(recipeToSelect))
                {
                    recipeUser.currentRecipe = context.recipeToSelectAtStart;
                }
            }
        }
        
        /// <summary>
        /// Dust is centred on the collider horizontally but at the building's base height. For a 4
        /// by 4 collider, shape scale is (1, 1) and the burst is (8+8)/16*100 = 100 particles; a 7
        /// by 4 collider gives scale (2, 1) and 137 particles after truncation.
        /// </summary>
        void PlayPlacementVisualEffect(Building building)
        {
            if (!currentPrefab.spawnDust)
            {
                return;
            }
            var bc = building.GetComponent<BoxCollider>();
            var pos = bc.bounds.center;
            pos.y = building.transform.position.y;
            var part = Instantiate(currentPrefab.spawnDust, pos, building.transform.rotation);
            var shape = part.shape;
            shape.scale = new Vector3((bc.size.x-1f)/3, (bc.size.z-1f)/3, 1);
            var dustAmount = (int)((bc.size.x * 2 + bc.size.z * 2) / 16 * 100);
            var emission = part.emission;
            emission.SetBurst(0, new ParticleSystem.Burst(0, dustAmount));
            part.Play();
        }
        
        void NotifyGameActionPerformed(object action)
        {
            // Wraps the action with the active actor so listeners know who performed it.
            var e = new GameActionPerformedEvent(action, Player.activeActor);
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(e);
        }

        Vector3 fallingTarget;

        void StartScriptedFalling()
        {
            isCurrentlyAnimatingFalling = true;
            // The visual hovers heightOffset above the landing height, so subtracting it gives the
            // ground or water surface computed in _UpdatePreview.
            fallingTarget = currentVisual.transform.position - Vector3.up * heightOffset;
        }
        
        void UpdateScriptedFalling()
        {
            currentVisual.transform.position = Vector3.Lerp(currentVisual.transform.position, fallingTarget, Time.unscaledDeltaTime * fallingSpeed);
            if (Vector3.Distance(currentVisual.transform.position, fallingTarget) <= 0.01f)
            {
                // Cleared before _Finish so that the StopMode calls inside _Finish are not skipped
                // by its early return.
                isCurrentlyAnimatingFalling = false;
                _Finish();
            }
        }

        /// <summary>
        /// Groups each visible connection's tiles, connectivity bytes and tiers by network, then
        /// for each network with a preview layer clears that layer and redraws every group. Pooled
        /// lists and the dictionary are returned at the end.
        /// </summary>
        void UpdateConnectivityTilesPreview(int x, int y)
        {
            var dict = DictionaryPool<ConnectivityNetwork, ICollection<Tuple<List<int>, byte[], int[]>>>.Get();
            var connectionManager = currentPrefab.connectionManager;
            // The null check in the condition makes a prefab without a connection manager yield an
            // empty dictionary.
            for (var i = 0; connectionManager != null && i < connectionManager.connections.Length; i++)
            {
                var connection = connectionManager.connections[i];
                if (connection.invisible) continue;
                var connectionTiles = connection.GetConnectionTiles(x, y, rotation, null);
                var connectionTileConnectivities = connection.GetConnectivities(rotation);
                    
                // One tier entry per connection tile, all set to the connection's tier.
                var tierWithConnection = new int[connectionTiles.Count];
                for (int j = 0; j < tierWithConnection.Length; j++)
                {
                    tierWithConnection[j] = connection.tier;
                }
                    
                var net = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(connection.network);
                if (!dict.TryGetValue(net, out var list))
                {
                    list = ListPool<Tuple<List<int>, byte[], int[]>>.Get();
                    dict[net] = list;
                }
                list.Add(new Tuple<List<int>, byte[], int[]>(connectionTiles, connectionTileConnectivities, tierWithConnection));
            }

            foreach (var kvp in dict)
            {
                var net = kvp.Key;
                var layer = net.layers.FirstOrDefault(l => l.name == connectivityTilesPreviewLayer);
                if (!layer) continue;
                layer.RemoveAllTiles();
                foreach (var tuple in kvp.Value)
                {
                    string error;
                    // A path that fails validation is not drawn, but its tiers are still set
                    // below.
                    if (layer.ValidatePathPlacement(tuple.obj1, out error))
                    {
                        layer.PlacePath(tuple.obj1, null, tuple.obj2, ConnectivityNetworkLayer.PlaceOptions.NONE);
                    }
                    var tierModule = layer.GetComponent<TierModule>();
                    if (tierModule)
                    {
                        // Tiers are written in order and stop at the first tile whose coordinates
                        // are off the map.
                        for (int i = 0; i < tuple.obj1.Count; i++)
                        {
                            if (!Tile.IsValid(Tile.GetCoordinates(tuple.obj1[i])))
                            {
                                break;
                            }

                            byte tier = 0;
                            if (i < tuple.obj3.Length)
                            {
                                tier = (byte)tuple.obj3[i];
                            }
                            else
                            {
                                Debug.Log("No tier data in previewData, network: "+net.networkName);
                            }

                            tierModule.SetTier(tuple.obj1[i], tier);
                        }
                    }
                }
                // Cast needed because the dictionary stores values as ICollection.
                ListPool<Tuple<List<int>, byte[], int[]>>.Return((List<Tuple<List<int>, byte[], int[]>>)kvp.Value);
            }
            DictionaryPool<ConnectivityNetwork, ICollection<Tuple<List<int>, byte[], int[]>>>.Return(dict);
        }
        
        /// <summary>
        /// Builds terrain faces for every affected tile into pooled lists and loads them into the
        /// holo mesh.
        /// </summary>
        void UpdateHolo()
        {
            var verts = ListPool<Vector3>.Get();
            var normals = ListPool<Vector3>.Get();
            var uvs = ListPool<Vector2>.Get();
            var indices = ListPool<int>.Get();

            foreach (var index in _affectedIndices)
            {
                int x, y;
                Tile.GetCoordinates(index, out x, out y);
                TerrainHelper.GenerateTileFaces(x, y, verts, normals, uvs, indices);
            }

            // Lifted 0.05 so the highlight sits just above the terrain faces it copies.
            for (int i = 0; i < verts.Count; i++)
            {
                var v = verts[i];
                v.y += 0.05f;
                verts[i] = v;
            }

            holoMesh.SetVertices(verts);
            holoMesh.SetNormals(normals);
            holoMesh.SetUVs(0, uvs);
            holoMesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
            
            holoMesh.RecalculateNormals();
            // New bounds keep culling correct as the footprint moves; UploadMeshData(false) keeps
            // the CPU copy so the mesh can be rewritten next frame.
            holoMesh.RecalculateBounds();
            holoMesh.UploadMeshData(false);

            ListPool<Vector3>.Return(verts);
            ListPool<Vector3>.Return(normals);
            ListPool<Vector2>.Return(uvs);
            ListPool<int>.Return(indices);
        }

        void _UpdatePreview()
        {
            UpdateUi();
            UpdateHolo();
            UpdateConnectivityTilesPreview(_tileX, _tileY);
            
            // Height is the highest valid affected tile, floored at the water level, plus
            // heightOffset: tiles at 2.0 and 2.5 with water at 1.0 and an offset of 1 give 3.5.
            // Because maxHeight starts at 0, the floor is never below 0.
            float maxHeight = 0;
            foreach (var i in _affectedIndices)
            {
                if(!Tile.IsValid(i)) continue;

                var pos = World.Pos(i);
                if (maxHeight < pos.y) maxHeight = pos.y;
            }

            Vector3 worldPos = World.Pos(_tileX, _tileY);
            worldPos.y = Mathf.Max(maxHeight, World.Water.waterLevel) + heightOffset;
            currentVisual.transform.position = worldPos;

            // Yaw moves 40% of the way each frame while pitch and roll are kept: from 0 to 90
            // degrees it goes 36, then 57.6.
            var targetRotation = Tile.GetRotation((byte) rotation);
            currentVisual.transform.rotation = Quaternion.Euler(new Vector3(currentVisual.transform.eulerAngles.x,
                Mathf.LerpAngle(currentVisual.transform.eulerAngles.y, targetRotation.eulerAngles.y, 0.4f),
                currentVisual.transform.eulerAngles.z));
        }

        void UpdateUi()
        {
            // Prompts are hidden while the pointer is over UI.
            if (Utils.IsPointerOverUI())
            {
                ui.SetActive(false);
                uiRotateOnly.SetActive(false);
                uiWithModules.SetActive(false);
                return;
            }

            var buildInfo = currentPrefab.GetComponent<IBuildModeInfo>();
            var cannotBeDuplicated = buildInfo != null && !buildInfo.CanBeDuplicated();
            // True when the prefab has a ModuleOwner or a hub is set.
            var hasModuleOwner = currentPrefab.GetComponent<ModuleOwner>() || context.hub;
            ui.SetActive(!cannotBeDuplicated && !hasModuleOwner);
            uiRotateOnly.SetActive(cannotBeDuplicated);
            uiWithModules.SetActive(!cannotBeDuplicated && hasModuleOwner);
            
            // Anchors the prompts on the valid affected tile nearest the camera, in screen space;
            // with no valid tile they follow the pointer.
            var tileBounds = _affectedIndices
                .Where(i => Tile.IsValid(i))
                .Select(i =>
                {
                    var pos = World.Pos(i);
                    var dis = Vector3.Distance(
                        pos,
                        ManagerBehaviour<CameraManager>.instance.transform.position
                        );
                    return new Tuple<float, Vector3>(dis, pos);
                })
                .OrderBy(t => t.obj1).FirstOrDefault();
            
            if(tileBounds == null)
            {
                ui.transform.position = InputManager.pointerPosition;
            }
            else
            {
                ui.transform.position = RectTransformUtility.WorldToScreenPoint(Camera.main, tileBounds.obj2);
            }

            uiRotateOnly.transform.position = ui.transform.position;
            uiWithModules.transform.position = ui.transform.position;
        }

        void HandleRotationInput()
        {
            bool buttonDown = InputManager.GetButtonDown(_rotateButton);
            float axis = InputManager.GetAxisRaw(rotateBuildingAxis);
            // The axis counts only when the mouse building rotation option is on.
            if (!GameOptions.mouseBuildingRotation) axis = 0f;

            if (!buttonDown && Mathf.Approximately(axis, 0f)) return;

            int rotateDir;
            // The button takes precedence over the axis.
            if (buttonDown)
            {
                rotateDir = -1;
            }
            else
            {
                rotateDir = (int)Mathf.Sign(axis);
            }
            
            // Wraps within 0 to 3: rotation 0 with the button gives -1, which becomes 3; rotation
            // 3 with a positive axis gives 4, which becomes 0.
            int newRot = ((byte) rotation) + rotateDir;
            if (newRot < 0)
            {
                newRot = 3;
            }

            if (newRot > 3)
            {
                newRot = 0;
            }

            rotation = (Direction) (byte) newRot;
            
            PlayRotateClip();
        }

        void PlayPlacementClip(Building building)
        {
            // Audio plays only when an AudioManager exists.
            if (ManagerBehaviour<AudioManager>.instance) ManagerBehaviour<AudioManager>.instance.PlayBuildingPlacementClip(building);
        }

        void PlayRotateClip()
        {
            if (ManagerBehaviour<AudioManager>.instance) ManagerBehaviour<AudioManager>.instance.PlayBuildingRotateClip();
        }

        void OpenContextUI()
        {
            // Opens the hub's context UI when the hub has the click component.
            var hubButton = context.hub?.GetComponent<OpenContextBasedUIOnClick>();
            if (hubButton != null) hubButton.Open();
        }

        // -------------------------------

        public override void StartMode()
        {
            // Requires a prepared prefab; the validator lookup needs the visualization that
            // InitVisualization creates.
            base.StartMode();
            InitVisualization();
            _placementValidator = currentVisual.GetComponentInChildren<BuildingPlacementValidator>();
        }

        public override void StopMode()
        {
            // Ignored during the fall so the pending placement still completes.
            if (isCurrentlyAnimatingFalling) return;
            base.StopMode();
            
            // Remove outline
            if (context.hub != null)
            {
                var hubButton = context.hub?.GetComponent<OpenContextBasedUIOnClick>();
                var buildingOutline = context.hub.GetComponent<BuildingOutline>();
                // The hub's highlight stays on while its context UI is already open.
                if (buildingOutline && (hubButton == null || hubButton.alreadyExistingUI == null))
                {
                    buildingOutline.ToggleHighlight(false, false);
                }
            }

            if (context.hub != null)
            {
                // Might be a module node owner
                context.hub?.SendMessage("OnStopBuildingInBuildMode", SendMessageOptions.DontRequireReceiver);
            }
            
            if (currentVisual != null)
            {
                Utils.Destroy(currentVisual);
            }
            
            if (currentHolo != null)
            {
                Utils.Destroy(currentHolo);
            }
            
            // Hide the connection tiles
            if (currentPrefab != null && currentPrefab.connectionManager != null)
            {
                foreach (var connection in currentPrefab.connectionManager.connections)
                {
                    var net = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(connection.network);
                    if (!net) continue;
                    var layer = net.layers.FirstOrDefault(l => l.name == connectivityTilesPreviewLayer);
                    if (!layer) continue;
                    layer.RemoveAllTiles();
                }
            }

            if (SimpleTooltip.instance && SimpleTooltip.instance.gameObject.activeSelf)
            {
                SimpleTooltip.CloseTooltip();
            }

            context.recipeToSelectAtStart = null;

            context.hub = null;
            currentPrefab = null;
            // Disabling the component also removes the input block handler through OnDisable.
            enabled = false;
            ui.SetActive(false);
            uiRotateOnly.SetActive(false);
            uiWithModules.SetActive(false);
        }

        public override void Update()
        {
            // The fall takes priority; while the pointer is over UI only the prompts refresh, and
            // the base update with its input and placement is skipped.
            if (isCurrentlyAnimatingFalling)
            {
                UpdateScriptedFalling();
                return;
            }
            if (currentPrefab == null) return;
            if (Utils.IsPointerOverUI())
            {
                UpdateUi();
                return;
            }
            base.Update();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Frees the material copy made in Awake.
            if (holoMaterialInstance)
            {
                Destroy(holoMaterialInstance);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _instance = this;
            // Copy made so that tinting in UpdatePreview stays local to this mode.
            holoMaterialInstance = new Material(holoMaterial);
        }

        protected override void UpdateInput()
        {
            if (isCurrentlyAnimatingFalling) return;
            
            _tileX = MousePos.tileX;
            _tileY = MousePos.tileY;
            _tileIndex = MousePos.tileIndex;
            HandleRotationInput();
            // The list is reused across frames and filled in place, so it is cleared first.
            _affectedIndices.Clear();
            currentPrefab.topology.GetAffectedTiles(_tileIndex, rotation, _affectedIndices);
        }

        protected override object GetGameAction()
        {
            // Built from the prefab, whereas _Finish dispatches the action with the placed
            // instance.
            return new BuildingPlacedGameAction(currentPrefab, _affectedIndices);
        }

        protected override string billDescription => $"Built {currentPrefab.buildingName}";

        public override void OnEnable()
        {
            base.OnEnable();
            // Registers this mode to block the rotate controls while enabled; OnDisable removes
            // the registration.
            InputManager.instance.SetBlockHandler(this, _rotateButton, rotateBuildingAxis);
        }

        public override void OnDisable()
        {
            base.OnDisable();
            InputManager.instance.RemoveBlockHandler(this, _rotateButton, rotateBuildingAxis);
        }

        protected override BuildingValidationResponse Validate(out string str)
        {
            str = null;
            // An off-map pointer tile is rejected with a null message.
            if (!Tile.IsValid(_tileX, _tileY)) return BuildingValidationResponse.CANNOT_PLACE;
            if (_placementValidator)
            {
                // The validator's first non-valid result is returned together with its error text.
                var result = _placementValidator.ValidatePlacement(currentPrefab, Player.activeActor, context, _tileIndex, rotation, _affectedIndices, null);
                if (result != BuildingValidationResponse.VALID)
                {
                    str = _placementValidator.GetValidationError();
                    return result;
                }
            }
            return BuildingValidationResponse.VALID;
        }

        protected override double GetBuildCost()
        {
            // Cost depends on the active actor and the pointer tile.
            return currentPrefab.GetCostForActor(Player.activeActor, _tileIndex);
        }

        protected override void Finish()
        {
            // Creation is deferred to _Finish, which runs when the fall lands.
            StartScriptedFalling();
        }

        protected override void UpdatePreview(bool valid)
        {
            // Tints the holo, then refreshes the UI, holo mesh, connection preview and visual
            // pose.
            holoMaterialInstance.color = valid ? okayColor : errorColor;
            _UpdatePreview();
        }

        public bool ShouldBlock(InputButton button)
        {
            // Blocks every button it is asked about.
            return true;
        }
    }
}
