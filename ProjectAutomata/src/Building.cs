/*
 * Represents a placed building. A static factory instantiates the prefab on a tile, records its
 * owner, region, settlement and price, and stamps its network connection tiles. It then registers
 * the building with BuildingManager before notifying its components. The same prefab also yields a
 * stripped-down preview object for placement. At runtime other code reads sibling components
 * through lazy references, UpdateBuilding toggles the running-only objects from the IsWorking and
 * CanWork flags, and ChangeOwner moves the building between actors. Demolition runs in reverse:
 * resources and connection tiles are released, the owner's list and BuildingManager drop the
 * building, and the GameObject is destroyed.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using System.Linq;
using System.Runtime.CompilerServices;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectAutomata
{
    /// <summary>
    /// Sits on each building GameObject. Sibling components such as BuildingTopology,
    /// BuildingConnectionManager and ModuleOwner are reached through the LazyComponentRef fields
    /// below, and BuildingBehaviour subclasses reach back to this component the same way.
    /// </summary>
    [SavegameEntityObject]
    [SavegameGameDataObject(gameDataType = "buildings")]
    public class Building : MonoBehaviour, IGameDataObject, IActorOwned, ICopyableSettings, IDemolishable, IGameDataLoadedListener, ICacheDependencyObject
    {
        /// <summary>
        /// Optional; when null or empty, buildingPanelName returns buildingName instead.
        /// </summary>
        [SerializeField]
        private string _buildingPanelName;

        /// <summary>
        /// Optional; when null or empty, constructionBarLabel returns buildingName instead.
        /// </summary>
        [SerializeField]
        private string _constructionBarLabel;

        /// <summary>
        /// Optional; buyPermit falls back to buildPermit when this is unset, using Unity's bool
        /// conversion, so a missing or destroyed asset also counts as unset.
        /// </summary>
        [GameDataObjectProperty(typeof(PermitType))]
        [SerializeField]
        private PermitType _buyPermit;

        [Header("Configuration")]
        [SavegameSerialized]
        public string buildingName;

        [TextArea]
        public string description;

        [FormerlySerializedAs("BaseCost")]
        public float baseCost;

        public ParticleSystem spawnDust;

        public int uiOrder;

        public ThemedSVGAsset svgIcon;
        

        public ThemedSprite constructionBarIcon;

        public ThemedSprite buildingPanelHeaderImage;

        public ThemedAudioEvent placementAudioEvent;

        [GameDataObjectProperty(typeof(BuildingTag))]
        public BuildingTag[] tags;

        [GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
        public DataCategory category;

        /// <summary>
        /// Objects shown only while the building runs. CreateBuildingInstance switches them off
        /// before activation, and UpdateBuilding switches them back on when IsWorking and CanWork
        /// are both set.
        /// </summary>
        public GameObject[] onlyEnabledOnBuildingRunning;

        [GameDataObjectProperty(typeof(PermitType))]
        public PermitType buildPermit;

        /// <summary>
        /// Set on each instance to the prefab it came from. The prefab prices new instances, and
        /// DemolishConnections reads the prefab's connection manager.
        /// </summary>
        [Header("Runtime Assigned")]
        public Building prefab;

        [SavegameSerialized]
        public Region region;

        [SavegameSerialized]
        public SettlementBase settlement;

        /// <summary>
        /// Current owner. ChangeOwner and OnDemolish keep it in step with the owner's buildings
        /// list, and OnDemolish leaves it null.
        /// </summary>
        public IActor buildingOwner;

        /// <summary>
        /// Tile index from Tile.GetIndex(x, y) of the placement cell. It is not saved, since x and
        /// y are kept in constructorParams for the savegame constructor Create.
        /// </summary>
        [NonSerialized]
        public int tile;

        [NonSerialized]
        public Direction rotation;

        [SavegameSerialized]
        public BuildingStateFlags buildingStateFlags;

        /// <summary>
        /// Arguments for re-creating this building through Create, in Create's parameter order:
        /// prefab identifier, x, y, rotation, owner GUID and a null context. ChangeOwner rewrites
        /// entry 4.
        /// </summary>
        [SavegameConstructorParams]
        public object[] constructorParams;

        /// <summary>
        /// Running state last applied by UpdateBuilding. It starts false, matching the running-only
        /// objects being switched off at creation.
        /// </summary>
        private bool _workingStateLastFrame;

        /// <summary>
        /// Built from tags on first use by the tagsonomy property and kept afterwards, so assigning
        /// a new tags array later does not change the answers.
        /// </summary>
        private Tagsonomy<BuildingTag> _tagsonomy;

        private LazyComponentRef<BuildingTopology> _topology;
        private LazyComponentRef<BuildingPlacementValidator> _validator;
        private LazyComponentRef<BuildingConnectionManager> _connectionManager;
        private LazyComponentRef<BuildingAnalysis> _analysis;
        private LazyComponentRef<IProductStorage> _storage;
        private LazyComponentRef<BuildingLogistics> _logistics;
        private LazyComponentRef<Module> _module;
        private LazyComponentRef<ModuleOwner> _moduleOwner;
        private LazyComponentRef<RecipeUser> _recipeUser;
        private LazyComponentRef<Harvester> _harvester;
        private LazyComponentRef<ResidentialBuilding> _house;
        private LazyComponentRef<AiBuildingPlacementEvaluator> _placementEvaluator;
        private LazyComponentRef<ManualDestinationManager> _manualDestinations;
        private LazyComponentRef<BuildingOutline> _outline;

        /// <summary>
        /// Price charged at creation, taken from the prefab's GetCostForActor for the owner and
        /// tile; refundAmount is three quarters of it.
        /// </summary>
        [SavegameSerialized]
        private double paidToBuild;

        private LazyComponentRef<IDemolishableRenderer> _demolishableRenderer;

        /// <summary>
        /// Raised by OnDemolish with the building, the demolishing actor and the owner it had just
        /// before removal; buildingOwner is already null at that point.
        /// </summary>
        public event Action<Building, IActor, IActor> onDemolish;

        /// <summary>
        /// Savegame entry point and normal placement path, where the order matters. The instance is
        /// fully set up and its connections placed before registration, and its tiles are flattened
        /// and claimed next. Only then do components receive OnBuildingCreated and
        /// IBuildingCreatedCallbackReceiver.OnCreated, so they see a registered building with its
        /// tiles in place. context, when given, is told last and receives the new building as the
        /// argument.
        /// </summary>
        [SavegameEntityConstructor]
        public static Building Create(Building prefab, int x, int y, Direction rotation, IActor owner, GameObject context = null)
        {
            Building building = CreateBuildingInstance(prefab, x, y, rotation, owner);
            ManagerBehaviour<BuildingManager>.instance.Register(building);
            building.UpdateAffectedTiles();
            building.gameObject.SendMessage("OnBuildingCreated", SendMessageOptions.DontRequireReceiver);
            Utils.Invoke<Building, IBuildingCreatedCallbackReceiver>(building, delegate (IBuildingCreatedCallbackReceiver receiver, Building built)
            {
                receiver.OnCreated(built);
            });
            context?.SendMessage("OnBuildingCreatedInContext", building, SendMessageOptions.DontRequireReceiver);
            return building;
        }

        /// <summary>
        /// Builds a stand-alone preview GameObject from a prefab without the full creation path: no
        /// registration, owner, tile or connections. Only BuildingBehaviours whose removeOnPreview
        /// is false are copied, plus plain child objects, and every renderer can be forced onto
        /// replaceMaterial.
        /// </summary>
        [CanBeNull]
        public static GameObject CreateTemporaryVisualization(Building prefab, Direction rotation = Direction.South, Material replaceMaterial = null)
        {
            GameObject preview = new GameObject();
            List<BuildingBehaviour> copiedBehaviours = ListPool<BuildingBehaviour>.Get();
            List<BuildingBehaviour> prefabBehaviours = ListPool<BuildingBehaviour>.Get();
            prefab.GetComponents(prefabBehaviours);
            
            foreach (BuildingBehaviour buildingBehaviour in prefabBehaviours)
            {
                // removeOnPreview defaults to true in BuildingBehaviour, so only subclasses that
                // override it to return false are copied.
                if (!buildingBehaviour.removeOnPreview)
                {
                    copiedBehaviours.Add(Utils.CopyComponent(buildingBehaviour, preview));
                }
            }
            ListPool<BuildingBehaviour>.Return(prefabBehaviours);
            // Preview initialization runs only after all copies exist, so each copied behaviour
            // can find the others on the preview.
            foreach (BuildingBehaviour copiedBehaviour in copiedBehaviours)
            {
                copiedBehaviour.InitializeAsPreview(prefab.gameObject, replaceMaterial);
            }
            ListPool<BuildingBehaviour>.Return(copiedBehaviours);
            GameObject prefabVisualization = prefab.GetComponent<BuildingVisuals>()?.visualization;
            GameObject previewVisualization = preview.GetComponent<BuildingVisuals>()?.visualization;
            List<NestedPrefab> nestedPrefabs = ListPool<NestedPrefab>.Get();
            for (int i = 0; i < prefab.transform.childCount; i++)
            {
                Transform child = prefab.transform.GetChild(i);
                // When the copied BuildingVisuals already gives the preview a visualization, the
                // prefab's own visualization child is skipped so it is not copied twice. Without
                // one, every child is considered.
                if (!previewVisualization || child.gameObject != prefabVisualization)
                {
                    nestedPrefabs.Clear();
                    child.GetComponentsInChildren<NestedPrefab>(nestedPrefabs);
                    // Children that contain a NestedPrefab anywhere below them are not copied at
                    // all.
                    if (nestedPrefabs.Count <= 0)
                    {
                        GameObject childCopy = Instantiate(child.gameObject, preview.transform);
                        childCopy.transform.localPosition = child.localPosition;
                        childCopy.transform.localRotation = child.localRotation;
                        childCopy.transform.localScale = child.localScale;
                    }
                }
            }
            ListPool<NestedPrefab>.Return(nestedPrefabs);
            // Applies to every renderer under the preview, including those in copied children.
            if (replaceMaterial)
            {
                List<Renderer> renderers = ListPool<Renderer>.Get();
                preview.GetComponentsInChildren(renderers);
                foreach (Renderer renderer in renderers)
                {
                    renderer.sharedMaterial = replaceMaterial;
                }
                ListPool<Renderer>.Return(renderers);
            }
            // Unlock effects are applied for the active player's tech tree, so the preview matches
            // what that player would build.
            prefab.GetComponent<TechTreeUser>()?.TryApplyingUnlockEffects(preview, Player.activeActor.Get<ITechTreeAgent>());
            // Rotation uses the same Tile.GetRotation mapping as placed buildings; the default is
            // South.
            preview.transform.rotation = Tile.GetRotation((byte)rotation);
            return preview;
        }

        /// <summary>
        /// Instantiates the prefab at the tile's world position under the buildings folder and
        /// fills in the runtime fields. The returned object is active but not yet registered with
        /// BuildingManager; Create does that.
        /// </summary>
        private static Building CreateBuildingInstance(Building prefab, int x, int y, Direction rotation, IActor owner)
        {
            Building building = Instantiate(prefab, World.Pos(x, y), Tile.GetRotation((byte)rotation), SceneFolders.GetFolder("BuildingsFolder"));
            building.prefab = prefab;
            building.name = building.buildingName;
            building.tile = Tile.GetIndex(x, y);
            building.rotation = rotation;
            building.buildingOwner = owner;
            // The owner's list is updated here. ChangeOwner and OnDemolish are the other places in
            // this class that edit it.
            owner.buildings.Add(building);
            building.region = ManagerBehaviour<RegionManager>.instance.GetRegionByTile(building.tile);
            building.settlement = building.region?.settlement;
            // Priced with the prefab for this owner and tile, so the tile's region feeds the cost
            // modifier.
            building.paidToBuild = prefab.GetCostForActor(owner, building.tile);
            building.constructorParams = new object[]
            {
                SavegamePrefabIdentifier.Create(typeof(Building), prefab.name),
                x,
                y,
                rotation,
                GuidMapper.instance.GetGUIDForObject(owner),
                null
            };
            // PlaceConnections needs tile, rotation and owner, which are set above.
            // CacheDependencies then resolves the component references and cascades into
            // components that cache their own.
            building.PlaceConnections();
            building.CacheDependencies();
            building.GetComponent<TechTreeUser>()?.Initialize();
            // Running-only objects start off, matching _workingStateLastFrame being false, so
            // UpdateBuilding enables them on the first switch to running.
            foreach (GameObject gameObject in building.onlyEnabledOnBuildingRunning)
            {
                gameObject.SetActive(false);
            }
            building.gameObject.SetActive(true);
            return building;
        }

        public PermitType buyPermit
        {
            get
            {
                if (!(_buyPermit))
                {
                    return buildPermit;
                }
                return _buyPermit;
            }
        }

        public string buildingPanelName
        {
            get
            {
                if (string.IsNullOrEmpty(_buildingPanelName))
                {
                    return buildingName;
                }
                return _buildingPanelName;
            }
            set
            {
                _buildingPanelName = value;
            }
        }

        public BuildingTopology topology
        {
            get
            {
                return _topology.Get(this);
            }
        }

        public BuildingPlacementValidator validator
        {
            get
            {
                return _validator.Get(this);
            }
        }

        public BuildingConnectionManager connectionManager
        {
            get
            {
                return _connectionManager.Get(this);
            }
        }

        public BuildingAnalysis analysis
        {
            get
            {
                return _analysis.Get(this);
            }
        }

        public IProductStorage storage
        {
            get
            {
                return _storage.Get(this);
            }
        }

        public BuildingLogistics logistics
        {
            get
            {
                return _logistics.Get(this);
            }
        }

        public Module module
        {
            get
            {
                return _module.Get(this);
            }
        }

        /// <summary>
        /// True when a Module component is present. The conversion is Unity's, so a destroyed
        /// component counts as absent; isModuleOwner works the same way.
        /// </summary>
        public bool isModule
        {
            get
            {
                return module;
            }
        }

        public ModuleOwner moduleOwner
        {
            get
            {
                return _moduleOwner.Get(this);
            }
        }

        public bool isModuleOwner
        {
            get
            {
                return moduleOwner;
            }
        }

        public RecipeUser recipeUser
        {
            get
            {
                return _recipeUser.Get(this);
            }
        }

        public Harvester harvester
        {
            get
            {
                return _harvester.Get(this);
            }
        }

        public ResidentialBuilding house
        {
            get
            {
                return _house.Get(this);
            }
        }

        public AiBuildingPlacementEvaluator placementEvaluator
        {
            get
            {
                return _placementEvaluator.Get(this);
            }
        }

        public ManualDestinationManager manualDestinations
        {
            get
            {
                return _manualDestinations.Get(this);
            }
        }

        public BuildingOutline outline
        {
            get
            {
                return _outline.Get(this);
            }
        }

        public string constructionBarLabel
        {
            get
            {
                if (string.IsNullOrEmpty(_constructionBarLabel))
                {
                    return buildingName;
                }
                return _constructionBarLabel;
            }
        }

        public double paidToBuildAmount
        {
            get
            {
                return paidToBuild;
            }
        }

        private Tagsonomy<BuildingTag> tagsonomy
        {
            get
            {
                return _tagsonomy ?? (_tagsonomy = new Tagsonomy<BuildingTag>(tags));
            }
        }

        public bool HasTag(BuildingTag tag)
        {
            return tagsonomy.HasTag(tag);
        }

        /// <summary>
        /// Returns true for an empty array and stops at the first missing tag.
        /// </summary>
        public bool HasAllTags(params BuildingTag[] tagsToCheck)
        {
            for (int i = 0; i < tagsToCheck.Length; i++)
            {
                if (!tagsonomy.HasTag(tagsToCheck[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false for an empty collection and stops at the first match; the List overload
        /// behaves the same.
        /// </summary>
        public bool HasAnyTag(BuildingTag[] tags)
        {
            foreach (BuildingTag buildingTag in tags)
            {
                if (tagsonomy.HasTag(buildingTag))
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasAnyTag(List<BuildingTag> tags)
        {
            foreach (BuildingTag buildingTag in tags)
            {
                if (tagsonomy.HasTag(buildingTag))
                {
                    return true;
                }
            }
            return false;
        }

        public List<BuildingTag> GetTags(List<BuildingTag> preAlloc = null)
        {
            return tagsonomy.GetTags(preAlloc);
        }

        /// <summary>
        /// With a combined mask every bit must be set. For example, UserEnabled | IsWorking is
        /// false when only UserEnabled is set. An empty mask is always true.
        /// </summary>
        public bool IsStateFlagSet(BuildingStateFlags flag)
        {
            return (buildingStateFlags & flag) == flag;
        }

        /// <summary>
        /// Sets or clears every bit in flag and leaves the other bits unchanged.
        /// </summary>
        public void SetStateFlag(BuildingStateFlags flag, bool value)
        {
            if (value)
            {
                buildingStateFlags |= flag;
                return;
            }
            buildingStateFlags &= ~flag;
        }

        /// <summary>
        /// Stores the name trimmed and upper-cased. On BuildingNameGenerator, nameUpToDate is
        /// always reset, and an empty or blank name clears usingCustomName.
        /// </summary>
        public void SetBuildingName(string newName)
        {
            buildingName = newName.Trim().ToUpper();
            BuildingNameGenerator component = GetComponent<BuildingNameGenerator>();
            if (component)
            {
                component.nameUpToDate = false;
                component.usingCustomName = !string.IsNullOrEmpty(buildingName);
            }
        }


        public void OrientCameraOnMe()
        {
            ManagerBehaviour<CameraManager>.instance.LookAt(this, LookAtMovementType.ANIMATED);
        }

        /// <summary>
        /// Sends a fresh left-button PointerEventData to every IPointerClickHandler on this object
        /// and its children, as a mouse click would.
        /// </summary>
        public void FakeClick()
        {
            foreach (IPointerClickHandler pointerClickHandler in GetComponentsInChildren<IPointerClickHandler>())
            {
                PointerEventData eventData = new PointerEventData(EventSystem.current)
                {
                    button = PointerEventData.InputButton.Left
                };
                pointerClickHandler.OnPointerClick(eventData);
            }
        }

        /// <summary>
        /// A null actor gets the plain baseCost. Otherwise the actor's tech tree, if any, replaces
        /// baseCost, and the result is scaled by the actor's building cost modifier. The modifier
        /// is given the tile's region when tile is 0 or more, and null otherwise. Example: baseCost
        /// 100, tech tree cost 80 and modifier 1.5 give 120.
        /// </summary>
        public double GetCostForActor(IActor actor, int tile = -1)
        {
            if (actor == null)
            {
                return baseCost;
            }
            float cost = baseCost;
            
            ITechTreeAgent techTreeAgent = actor.techTree;
            if (techTreeAgent != null)
            {
                cost = (float)techTreeAgent.GetBuildingCost(this);
            }
            
            Region region = null;
            if (tile >= 0)
            {
                region = ManagerBehaviour<RegionManager>.instance.GetRegionByTile(tile);
            }
            return cost * actor.modifiers.GetBuildingCostModifier(this, region);
        }

        public double GetLocalPlayerCost(int tile = -1)
        {
            return GetCostForActor(Player.activeActor, tile);
        }

        public IActor GetControlledBy()
        {
            return buildingOwner;
        }

        /// <summary>
        /// Meant to be called repeatedly; it does work only when the running state (IsWorking and
        /// CanWork both set) differs from the last applied one.
        /// </summary>
        public void UpdateBuilding()
        {
            bool isRunning = IsStateFlagSet(BuildingStateFlags.IsWorking) && IsStateFlagSet(BuildingStateFlags.CanWork);
            if (_workingStateLastFrame == isRunning)
            {
                return;
            }

            _workingStateLastFrame = isRunning;
            List<ParticleSystem> particleSystems = ListPool<ParticleSystem>.Get();
            foreach (GameObject gameObject in onlyEnabledOnBuildingRunning)
            {
                particleSystems.Clear();
                gameObject.GetComponentsInChildren(particleSystems);
                // Objects without particle systems are simply shown or hidden. Objects with
                // particles are activated when starting, but stay active when stopping so that
                // emission ends and live particles can finish. For example, a stopped smoke stack
                // stays active with emission off.
                if (particleSystems.Count == 0 | isRunning)
                {
                    gameObject.SetActive(isRunning);
                    if (particleSystems.Count == 0)
                    {
                        continue;
                    }
                }
                
                // Only systems whose emitting state disagrees are touched, so systems already
                // running are not restarted.
                foreach (ParticleSystem particleSystem in particleSystems)
                {
                    if (particleSystem.isEmitting != isRunning)
                    {
                        if (isRunning)
                        {
                            particleSystem.Play();
                        }
                        else
                        {
                            particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                        }
                    }
                }
            }
            ListPool<ParticleSystem>.Return(particleSystems);
        }

        /// <summary>
        /// Only buildings with an IDiscoverable component take part. The buildings of the active
        /// player and of each AI player are checked, since any of them may hold a discoverer in
        /// range.
        /// </summary>
        private void UpdateDiscoverersAfterOwnerChanged()
        {
            if (GetComponent<IDiscoverable>() == null)
            {
                return;
            }
            UpdateDiscoverersAfterOwnerChanged(Player.activeActor);
            foreach (AiPlayer aiPlayer in ManagerBehaviour<AiPlayerManager>.instance.aiPlayers)
            {
                UpdateDiscoverersAfterOwnerChanged(aiPlayer);
            }
        }

        /// <summary>
        /// Each of the actor's buildings that carries a BuildingDiscoverer with this tile in range
        /// re-evaluates this building.
        /// </summary>
        private void UpdateDiscoverersAfterOwnerChanged(IActor actor)
        {
            foreach (Building building in actor.buildings)
            {
                BuildingDiscoverer discoverer = building.GetComponent<BuildingDiscoverer>();
                if (discoverer != null && discoverer.IsWithinRange(tile))
                {
                    discoverer.UpdateDiscoverables(this);
                }
            }
        }
        /// <summary>
        /// Flattens the terrain visuals under the footprint, then tells each tile's resource node
        /// and the connectivity network manager that something now sits there. A missing topology
        /// leaves the list empty, so nothing changes.
        /// </summary>
        private void UpdateAffectedTiles()
        {
            List<int> list = ListPool<int>.Get();
            topology?.GetAffectedTiles(list);
            World.Visuals.SetFlat(list, true);
            foreach (int tile in list)
            {
                World.ResourceNodes.GetResource(tile)?.OnBuiltOnTop(this);
                ManagerBehaviour<ConnectivityNetworkManager>.instance.OnBuiltOnTop(tile);
            }
            ListPool<int>.Return(list);
        }

        /// <summary>
        /// Stamps each visible connection onto its network's reality layer with this owner and
        /// requires tile, rotation and buildingOwner to be set. Networks without a TierModule get a
        /// plain Place. Tiered networks also get a tier chosen for each tile from the tiles already
        /// there.
        /// </summary>
        private void PlaceConnections()
        {
            BuildingConnectionManager buildingConnectionManager = connectionManager;
            for (int i = 0; i < buildingConnectionManager.connections.Length; i++)
            {
                Connection connection = buildingConnectionManager.connections[i];
                if (!connection.invisible)
                {
                    ConnectivityNetwork network = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(connection.network);
                    if (network != null)
                    {
                        Tile.GetCoordinates(tile, out var x, out var y);
                        List<int> connectionTiles = connection.GetConnectionTiles(x, y, rotation);
                        // connectivities[j] belongs to connectionTiles[j], and both depend on
                        // rotation.
                        byte[] connectivities = connection.GetConnectivities(rotation);
                        TierModule tierModule = network.realityLayer.GetComponent<TierModule>();
                        Direction connectionDirection = connection.GetConnectionDirection(rotation);
                        for (int j = 0; j < connectionTiles.Count; j++)
                        {
                            if (tierModule == null)
                            {
                                network.realityLayer.Place(connectionTiles[j], buildingOwner, connectivities[j]);
                            }
                            else
                            {
                                int index = connectionTiles[j];
                                // -1 marks a tile with nothing placed on this layer yet.
                                int tileTier = (!network.realityLayer.At(index)) ? -1 : tierModule.GetTier(index);
                                // The neighbour is the next tile from connectionTiles[j] in the
                                // connection's direction. Examples: a tile of tier 2 beside tier 2
                                // keeps 2; an empty tile beside tier 1 takes 1; a tile of tier 2
                                // beside tier 1 takes the connection's tier.
                                int neighbourIndex = connectionTiles[j];
                                Tile.GetCoordinates(neighbourIndex, out x, out y);
                                Tile.Move(ref x, ref y, (int)connectionDirection);
                                neighbourIndex = Tile.GetIndex(x, y);
                                // Tier rule: keep the tile's own tier, take the other tier when
                                // the tile had none, and use the connection's tier when the two
                                // differ or neither exists. This lookup uses neighbourIndex, the
                                // neighbouring tile in the connection's direction.
                                if (network.realityLayer.At(neighbourIndex))
                                {
                                    int tier = tierModule.GetTier(neighbourIndex);
                                    if (tileTier < 0 && tier >= 0)
                                    {
                                        tileTier = tier;
                                    }
                                    else if (tileTier != tier)
                                    {
                                        tileTier = connection.tier;
                                    }
                                }
                                else if (tileTier < 0)
                                {
                                    tileTier = connection.tier;
                                }
                                // The built-on-top notification runs before Place here, and Place
                                // uses PlaceOptions.NONE instead of the default options used in
                                // the untiered branch.
                                ManagerBehaviour<ConnectivityNetworkManager>.instance.OnBuiltOnTop(index);
                                network.realityLayer.Place(connectionTiles[j], buildingOwner, connectivities[j], ConnectivityNetworkLayer.PlaceOptions.NONE);
                                // Cast to byte; tileTier is at least 0 at this point because both -1
                                // cases are replaced by a tier.
                                tierModule.SetTier(connectionTiles[j], (byte)tileTier);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves one reference, and when that component is itself an ICacheDependencyObject,
        /// lets it cache its own references too.
        /// </summary>
        private void CacheDependency<T>(ref LazyComponentRef<T> lazyRef)
        {
            (lazyRef.Get(this) as ICacheDependencyObject)?.CacheDependencies();
        }

        /// <summary>
        /// Starts with UserEnabled as the only set flag, so the building is not treated as running
        /// until IsWorking and CanWork are set.
        /// </summary>
        private void Awake()
        {
            buildingStateFlags = BuildingStateFlags.UserEnabled;
            if (topology)
            {
                topology.InitializeCollider();
            }
        }

        /// <summary>
        /// Three quarters of the price paid; for example, 1000 paid refunds 750.
        /// </summary>
        private double GetDemolishRefundedAmount()
        {
            return paidToBuild * 0.75;
        }

        /// <summary>
        /// Removes or trims this building's connection tiles on each network, where affectedTiles
        /// is the footprint passed in by OnDemolish. A tile is kept but trimmed in three cases: its
        /// connection is marked preventDemolish, another actor owns it, or it links in more than
        /// one direction and lies outside the footprint. Otherwise it is removed.
        /// </summary>
        private void DemolishConnections(List<int> affectedTiles)
        {
            List<Direction> list = ListPool<Direction>.Get();
            int x;
            int y;
            // Position and direction are read back from the transform rather than from tile and
            // rotation, and the prefab's connection manager lists the tiles.
            Tile.GetCoordinates(Tile.GetIndex(transform.position), out x, out y);
            Direction buildingDirection = (Direction)Tile.GetDirection(transform.rotation);
            foreach (BuildingNetworkConnections buildingNetworkConnections in prefab.connectionManager.GetConnectionIndices(x, y, buildingDirection))
            {
                ConnectivityNetwork network = ManagerBehaviour<ConnectivityNetworkManager>.instance.GetNetwork(buildingNetworkConnections.network);
                if (network != null)
                {
                    foreach (int tile in buildingNetworkConnections.tiles)
                    {
                        if (buildingNetworkConnections.preventDemolish || !(network.realityLayer.GetOwner(tile) == buildingOwner) || (Tile.GetDirCountFromConnectivity(network.realityLayer.GetConnectivity(tile)) > 1 && !affectedTiles.Contains(tile)))
                        {
                            list.Clear();
                            // Trimming keeps only the directions that lead outside the footprint.
                            // For example, a road tile linked north and east, with east pointing
                            // into the footprint, keeps only north.
                            list.AddRange(Tile.GetDirsFromConnectivity(network.realityLayer.GetConnectivity(tile)));
                            list.RemoveAll(delegate (Direction direction)
                            {
                                return affectedTiles.Contains(Tile.Move(tile, direction));
                            });
                            network.realityLayer.SetConnectivity(tile, Tile.GetConnectivityFromDirs(list));
                            network.realityLayer.UpdateTile(tile);
                        }
                        else
                        {
                            network.realityLayer.Remove(tile);
                        }
                    }
                }
            }
            ListPool<Direction>.Return(list);
        }

        public event Action<IActorOwned, IActor, IActor> onOwnerChanged;

        /// <summary>
        /// Moves the building to newOwner by updating the field, the saved owner GUID, both owners'
        /// buildings lists and nearby discoverers. It then recursively moves each attached module's
        /// building before raising onOwnerChanged with the old and new owner.
        /// </summary>
        public void ChangeOwner(IActor newOwner)
        {
            IActor arg = buildingOwner;
            buildingOwner = newOwner;
            // Index 4 holds the owner GUID in the array built by CreateBuildingInstance, so the
            // saved arguments name the new owner.
            constructorParams[4] = GuidMapper.instance.GetGUIDForObject(newOwner);
            arg.buildings.Remove(this);
            buildingOwner.buildings.Add(this);
            UpdateDiscoverersAfterOwnerChanged();
            if (moduleOwner)
            {
                foreach (Module module in moduleOwner.modules)
                {
                    module.building.ChangeOwner(newOwner);
                }
            }
            onOwnerChanged?.Invoke(this, arg, buildingOwner);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IActor GetOwner()
        {
            return buildingOwner;
        }

        /// <summary>
        /// Resolves eight of the component references up front; the others are fetched on first
        /// use.
        /// </summary>
        public void CacheDependencies()
        {
            CacheDependency(ref _topology);
            CacheDependency(ref _validator);
            CacheDependency(ref _connectionManager);
            CacheDependency(ref _moduleOwner);
            CacheDependency(ref _recipeUser);
            CacheDependency(ref _harvester);
            CacheDependency(ref _house);
            CacheDependency(ref _placementEvaluator);
        }

        /// <summary>
        /// Copies onto another Building only the UserEnabled bit and a name derived by
        /// Utils.IncreaseIndex. Other flags are left as they are, and targets that are not a
        /// Building are ignored.
        /// </summary>
        public void WriteMySettingsTo(object other)
        {
            Building building = other as Building;
            if (building == null)
            {
                return;
            }
            if ((buildingStateFlags & BuildingStateFlags.UserEnabled) != 0)
            {
                building.buildingStateFlags |= BuildingStateFlags.UserEnabled;
            }
            else
            {
                building.buildingStateFlags &= ~BuildingStateFlags.UserEnabled;
            }
            building.SetBuildingName(Utils.IncreaseIndex(buildingName, false));
        }

        public double refundAmount
        {
            get
            {
                return GetDemolishRefundedAmount();
            }
        }

        [CanBeNull]
        public GameObject visualization
        {
            get
            {
                return gameObject;
            }
        }

        Transform IDemolishable.transform
        {
            get
            {
                return base.transform;
            }
        }

        public bool requiresPopup
        {
            get
            {
                return true;
            }
        }

        public string demolishSound
        {
            get
            {
                return "DemolishBuilding";
            }
        }

        public IDemolishableRenderer demolishableRenderer
        {
            get
            {
                return _demolishableRenderer.Get(this);
            }
        }

        /// <summary>
        /// The footprint is read before anything is removed, and resource nodes and connection
        /// tiles are released against it. The terrain is then unflattened and the owner's list
        /// drops the building. The owner field is cleared before onDemolish fires, but handlers
        /// still receive the previous owner. Deregistration and DestroyImmediate come last, so the
        /// object is gone when this returns.
        /// </summary>
        public void OnDemolish(IActor demolisher)
        {
            List<int> list = ListPool<int>.Get();
            topology.GetAffectedTiles(list);
            foreach (int tile in list)
            {
                World.ResourceNodes.GetResource(tile)?.HarvesterDemolished(this);
            }
            DemolishConnections(list);
            ManagerBehaviour<World>.instance?.visuals.SetFlat(list, false);
            ListPool<int>.Return(list);
            buildingOwner.buildings.Remove(this);
            IActor actor = buildingOwner;
            buildingOwner = null;
            Action<Building, IActor, IActor> onDemolish = this.onDemolish;
            if (onDemolish != null)
            {
                onDemolish(this, demolisher, actor);
            }
            ManagerBehaviour<BuildingManager>.instance?.DeRegister(this, false);
            DestroyImmediate(gameObject);
        }

        /// <summary>
        /// Only switches off the renderer's highlight; OnDemolish is what removes the building.
        /// </summary>
        public void DestroyDemolishable()
        {
            demolishableRenderer.OnDisableHighlight();
        }

        [CanBeNull]
        public string groupName
        {
            get
            {
                return null;
            }
        }

        DataCategory IGameDataObject.category
        {
            get
            {
                return category;
            }
        }

        /// <summary>
        /// Caches references first, then forwards the call to every IGameDataLoadedListener on this
        /// object and its children except this one. GetComponentsInChildren also returns this
        /// component, and calling it would recurse without end.
        /// </summary>
        public void OnGameDataLoaded()
        {
            CacheDependencies();
            List<IGameDataLoadedListener> list = ListPool<IGameDataLoadedListener>.Get();
            GetComponentsInChildren(list);
            foreach (IGameDataLoadedListener gameDataLoadedListener in list)
            {
                if (gameDataLoadedListener != this)
                {
                    gameDataLoadedListener.OnGameDataLoaded();
                }
            }
            ListPool<IGameDataLoadedListener>.Return(list);
        }
    }
}
