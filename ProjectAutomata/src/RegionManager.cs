/*
 * Keeps the world's regions indexed by id and by tile, draws a renderer for each region border,
 * and colors every border by the region's permit owner. Regions enter through AddRegion, which
 * also builds their border renderers. Tile visual updates and permit changes only mark a region
 * dirty, and Update redraws the dirty borders once per frame. OnWorldBecameReady subscribes to
 * world, permit and day-end events and marks all regions dirty, and OnDestroy removes those
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject(queue = 85)]
    public class RegionManager : ManagerBehaviour<RegionManager>, IWorldReadyListener, IInputButtonBlockHandler
    {
        /// <summary>
        /// Filled once in InitializeSingletonInstance with every product that carries
        /// waterProductTag.
        /// </summary>
        private List<ProductDefinition> _waterResources = new List<ProductDefinition>();

        [GameDataObjectProperty] public ProductTag waterProductTag;

        [GameDataObjectProperty] public InputButton regionToggleButton;
        
        public Color defaultBorderColor;
        
        private const string REGION_FOLDER_NAME = "Regions";
        [UnityEngine.SerializeField, GameDataObjectProperty] private Region _regionPrefab;
        [UnityEngine.SerializeField] private RegionBorderRenderer _borderPrefab;

        /// <summary>
        /// Returns a new ReadOnlyList wrapper over the list on each access.
        /// </summary>
        public ReadOnlyList<ProductDefinition> waterResources => new ReadOnlyList<ProductDefinition>(_waterResources);

        [SavegameEntityList] private ICollection<Region> _serializedRegions = new List<Region>();
        private readonly Dictionary<Guid, Region> _regionsById = new Dictionary<Guid, Region>();
        /// <summary>
        /// When two regions claim the same tile, the one added last wins.
        /// </summary>
        private readonly Dictionary<int, Region> _regionsByTile = new Dictionary<int, Region>();
        private IDictionary<Guid, List<RegionBorderRenderer>> borderRegionRenderers = new Dictionary<Guid, List<RegionBorderRenderer>>();

        private HashSet<Guid> dirtyRegionBorders = new HashSet<Guid>();

        public IEnumerable<Region> regions => _regionsById.Values;
        public int regionCount => _regionsById.Count;

        public Transform regionFolder => SceneFolders.GetFolder(REGION_FOLDER_NAME);


        /// <summary>
        /// Only builds the region from the prefab; it is not indexed until it is passed to
        /// AddRegion.
        /// </summary>
        public Region CreateRegion(string regionName, int center, IEnumerable<int> tiles, IEnumerable<RegionBorder> borders)
        {
            return Region.Create(_regionPrefab, regionName, center, tiles, borders);
        }


        /// <summary>
        /// Call this once per region. A second call with the same id makes Dictionary.Add in
        /// CreateBorderRenderers throw, after the region has already been appended and indexed.
        /// </summary>
        public void AddRegion(Region region)
        {
            _serializedRegions.Add(region);
            _regionsById[region.id] = region;
            foreach (var tile in region.tiles)
            {
                _regionsByTile[tile] = region;
            }

            CreateBorderRenderers(region);

            // Parenting keeps the region's local transform values rather than its world position.
            region.transform.SetParent(regionFolder.transform, false);
        }

        public Region GetRegionById(Guid regionId)
        {
            _regionsById.TryGetValue(regionId, out Region region);
            return region;
        }

        public Region GetRegionByTile(int tile)
        {
            _regionsByTile.TryGetValue(tile, out Region region);
            return region;
        }

        /// <summary>
        /// With a null region, this is true for any tile that has no region.
        /// </summary>
        public bool TileBelongsToRegion(int tile, Region region)
        {
            return region == GetRegionByTile(tile);
        }

        private void OnTileUpdate(int tile, WorldUpdateMask updateMask)
        {
            // Only visual updates can change a border, so other update kinds are ignored.
            if ((updateMask & WorldUpdateMask.VISUALS) == 0)
                return;

            // For a tile outside any region this is null, and there is no border to redraw.
            var region = GetRegionByTile(tile);
            if (region == null)
                return;

            MarkRegionBorderDirty(region);
        }

        private void OnPermitChange(Region region)
        {
            MarkRegionBorderDirty(region);
        }

        private void OnDayEnd(GameDate gd)
        {
            Tick();
        }

        private void Tick()
        {
            foreach (var region in _regionsById.Values)
            {
                region.Tick();
            }
        }

        public void Update()
        {
            // The toggle is read only while permit management is on, which is also the flag
            // ShouldBlock reports for this button.
            if (ManagerBehaviour<PermitManager>.instance.permitManagementEnabled)
            {
                if (InputManager.GetButtonDown(regionToggleButton))
                    regionFolder.gameObject.SetActive(!regionFolder.gameObject.activeSelf);
            }

            ManageDirtyRegions();
        }

        private void ManageDirtyRegions()
        {
            // Because this is a HashSet, a region marked many times in one frame is redrawn once;
            // ids with no border renderers are skipped.
            foreach (var regionId in dirtyRegionBorders)
            {
                if (borderRegionRenderers.TryGetValue(regionId, out var renderers))
                {
                    foreach (var renderer in renderers)
                    {
                        renderer.UpdateHeights();
                        UpdateRegionBorderColor(renderer, GetRegionById(regionId));
                    }
                }
            }

            // The set is cleared only after the loop, because changing it while enumerating would
            // throw.
            dirtyRegionBorders.Clear();
        }

        /// <summary>
        /// A region with no permit owner, where GetPermitOwner gives null, gets defaultBorderColor.
        /// </summary>
        private void UpdateRegionBorderColor(RegionBorderRenderer renderer, Region region)
            =>  renderer.SetColor(ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region)?.color ?? defaultBorderColor);

        public void MarkRegionBorderDirty(Region region)
        {
            dirtyRegionBorders.Add(region.id);
        }

        private void CreateBorderRenderers(Region region)
        {
            int i = 0;
            var renderers = new List<RegionBorderRenderer>(region.borders.Count);
            
            foreach (var regionBorder in region.borders)
            {
                var borderRenderer = GameObject.Instantiate(_borderPrefab, regionFolder);
                // The pre-increment numbers borders from 1 with two digits, for example "North -
                // Border 01", then "North - Border 02".
                borderRenderer.name = $"{region.name} - Border {++i:00}";
                // Each border is instantiated under the region folder, then moved under the region
                // itself, keeping its local transform values.
                borderRenderer.transform.SetParent(region.transform, false);
                borderRenderer.Initialize(regionBorder);
                UpdateRegionBorderColor(borderRenderer, region);

                renderers.Add(borderRenderer);
            }
            borderRegionRenderers.Add(region.id, renderers);
        }

        public bool ShouldBlock(InputButton button)
        {
            return ManagerBehaviour<PermitManager>.instance.permitManagementEnabled;
        }

        protected override void InitializeSingletonInstance()
        {
            foreach (ProductDefinition productDefinition in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
            {
                if (productDefinition.HasTag(waterProductTag)) _waterResources.Add(productDefinition);
            }

            InputManager.instance.SetBlockHandler(this, regionToggleButton);
        }

        /// <summary>
        /// Each event source is checked for null before unsubscribing, so teardown still runs if
        /// that manager no longer exists.
        /// </summary>
        protected override void OnDestroy()
        {
            if (ManagerBehaviour<World>.instance != null)
                ManagerBehaviour<World>.instance.onWorldTileUpdated -= OnTileUpdate;
            if (ManagerBehaviour<PermitManager>.instance != null)
                ManagerBehaviour<PermitManager>.instance.onRegionPermitChangeEvent -= OnPermitChange;
            if (ManagerBehaviour<TimeManager>.instance != null)
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
            InputManager.instance.RemoveBlockHandler(this, regionToggleButton);
            base.OnDestroy();
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // The region folder starts visible only when permit management is enabled.
            regionFolder.gameObject.SetActive(ManagerBehaviour<PermitManager>.instance.permitManagementEnabled);

            // Marking every region dirty makes the next Update set heights and colors for all
            // borders.
            foreach (var region in _regionsById.Values)
            {
                MarkRegionBorderDirty(region);
            }

            ManagerBehaviour<World>.instance.onWorldTileUpdated += OnTileUpdate;
            ManagerBehaviour<PermitManager>.instance.onRegionPermitChangeEvent += OnPermitChange;
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }
    }
    
}
