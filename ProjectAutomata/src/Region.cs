/*
 * A region is a named set of tiles with a center, borders, resource sites and two permit
 * cooldowns. It is built through Create, which instantiates a prefab, fills the tile list and
 * lookup set, and stores its arguments for savegame reconstruction, then registers the region with
 * RegionManager. FindAvailableResources counts resource-node tiles per product and records each
 * product's tile nearest the center; any water tile makes the water resources effectively
 * unlimited. OnWorldBecameReady rescans only for a loaded world and then initializes the sites.
 * Tick counts the cooldowns down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace ProjectAutomata
{
    [SavegameEntityObject]
    public class Region : MonoBehaviour, IWorldReadyListener
    {

        public string regionName { get { return _regionName; } }
    
        [SavegameSerialized]
        private string _regionName;

        [SavegameSerialized, FormerlySerializedAs("_regionalBuilding"), Header("DEBUG Runtime Info")]
        public Building regionalBuilding;

        /// <summary>
        /// True while settlement refers to a live object, using Unity's bool conversion.
        /// </summary>
        public bool hasSettlement { get { return settlement; } }
        [SavegameSerialized, FormerlySerializedAs("_settlement")]
        public SettlementBase settlement;
    
        public Guid id { get { return _id; } }
        private Guid _id;

        public int center { get { return _center; } }
        private int _center;
    
        public ReadOnlyList<int> tiles { get { return new ReadOnlyList<int>(_tiles); }}
        private List<int> _tiles;

        public List<RegionBorder> borders { get; private set; }
   
        /// <summary>
        /// Maps each product to its tile count; within this class only FindAvailableResources
        /// writes it, so it is empty until that method runs.
        /// </summary>
        public Dictionary<ProductDefinition, int> availableResources { get { return _resourceAmounts; }}
        private readonly Dictionary<ProductDefinition, int> _resourceAmounts = new Dictionary<ProductDefinition, int>();
        /// <summary>
        /// Maps each product to the tile nearest the center that holds one of its nodes.
        /// </summary>
        private readonly Dictionary<ProductDefinition, int> _closestResourceTiles = new Dictionary<ProductDefinition, int>();

        [SavegameSerialized]
        private List<ResourceSite> _resourceSites = new List<ResourceSite>();
        public List<ResourceSite> resourceSites { get{ return _resourceSites; } }

        public int permitAuctionCooldown { get { return _permitAuctionCooldown; } set { _permitAuctionCooldown = value; } }
        [SavegameSerialized]
        private int _permitAuctionCooldown;

        public int permitPurchaseCooldown { get { return _permitPurchaseCooldown; } set { _permitPurchaseCooldown = value; } }
        [SavegameSerialized]
        private int _permitPurchaseCooldown;

        /// <summary>
        /// A new region gets a freshly generated id and then goes through the savegame constructor
        /// below.
        /// </summary>
        public static Region Create(Region prefab, string regionName, int center, IEnumerable<int> tiles, IEnumerable<RegionBorder> borders)
        {
            return Create(prefab, regionName, Guid.NewGuid().ToString(), center, tiles, borders);
        }
        
        /// <summary>
        /// Set only in Create; ContainsTile depends on it being filled there.
        /// </summary>
        HashSet<int> _tileLookup;

        [SavegameConstructorParams]
        private object[] _constructorParameters;

        [SavegameEntityConstructor]
        public static Region Create(Region prefab, string regionName, string id, int center, IEnumerable<int> tiles, IEnumerable<RegionBorder> borders)
        {
            Region instance = Instantiate(prefab);
            instance._regionName = instance.name = regionName;
            // id must be a parsable Guid string, because new Guid throws a FormatException
            // otherwise.
            instance._id = new Guid(id);
            instance._center = center;
            instance._tiles = new List<int>(tiles);
            instance._tileLookup = new HashSet<int>(instance._tiles);
            instance.borders = new List<RegionBorder>(borders);

            // Stored in the same order as this method's parameters, with the prefab replaced by
            // its SavegamePrefabIdentifier, so that the entries match this
            // SavegameEntityConstructor's signature.
            instance._constructorParameters = new object[] 
            {
                SavegamePrefabIdentifier.Create(prefab),
                regionName,
                id,
                center,
                tiles,
                borders
            };
        
            // Every region created through this method registers itself with RegionManager.
            RegionManager.instance.AddRegion(instance);
            
            return instance;
        }

        public bool ContainsTile(int tile)
        {
            return _tileLookup.Contains(tile);
        }
    
        public bool IsResourceAvailable(ProductDefinition product)
        {
            return _resourceAmounts.ContainsKey(product);
        }

        public bool IsAnyResourceAvailable()
        {
            return _resourceAmounts.Count > 0;
        }
    
        public int CountResource(ProductDefinition product)
        {
            if(!_resourceAmounts.TryGetValue(product, out int count)) return 0;
            return count;
        }
    
        /// <summary>
        /// Suppose three iron-node tiles lie at distances 4, 2 and 2 from the center. They give a
        /// count of 3, and the first distance-2 tile is kept as the closest, because only a
        /// strictly smaller distance replaces the stored one.
        /// </summary>
        public void FindAvailableResources()
        {
            WorldWater water = World.instance.water;
            bool hasWater = false;
            _resourceAmounts.Clear();
        
            // Pooled scratch map holding the best distance seen so far for each product; it is
            // returned to the pool before the method ends.
            var nodeWorldDistances = DictionaryPool<ProductDefinition, float>.Get();

            foreach (int tile in tiles)
            {
                if(water.IsWater(tile)) 
                {
                    hasWater = true;
                }
            
                ResourceNode node = ResourceNode.All.Get(tile);
                if (node && node.resourceProduct)
                {
                    if(!_resourceAmounts.TryGetValue(node.resourceProduct, out int currentTotal)) 
                    {
                        currentTotal = 0;
                    }
                
                    _resourceAmounts[node.resourceProduct] = currentTotal + 1;
                    
                    float distanceFromCenter = Tile.Distance(center, tile);
                    
                    if(!nodeWorldDistances.TryGetValue(node.resourceProduct, out float lastDistance) || distanceFromCenter < lastDistance)
                    {
                        lastDistance = distanceFromCenter;
                        _closestResourceTiles[node.resourceProduct] = tile;
                    }

                    nodeWorldDistances[node.resourceProduct] = lastDistance;
                }
            }
            
            DictionaryPool<ProductDefinition, float>.Return(nodeWorldDistances);
        
            // A single water tile sets every water resource's count to int.MaxValue, overwriting
            // any counted value, so CountResource reports it as effectively unlimited.
            if (hasWater)
            {
                foreach (ProductDefinition waterResource in RegionManager.instance.waterResources)
                {
                    _resourceAmounts[waterResource] = int.MaxValue;
                }
            }
        }

        public void AddResourceSite(ResourceSite resouceSite)
        {
            _resourceSites.Add(resouceSite);
        }
        
        public bool TryGetClosestResource(ProductDefinition product, out int tile)
        {
            return _closestResourceTiles.TryGetValue(product, out tile);
        }

        public bool TryGetResourceSite(int tile, out ResourceSite site)
        {
            // Linear search that returns the first site whose center equals tile.
            site = _resourceSites.Find(rs => rs.center == tile);
            return site != null;
        }
        

        /// <summary>
        /// Rescans resources only for a world loaded from a savegame, and does so before any
        /// resource site is initialized.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (isLoadedFromSavegame)
            {
                FindAvailableResources();
            }

            foreach (var site in _resourceSites)
            {
                site.Initialize(this, isLoadedFromSavegame);
            }
        }

        /// <summary>
        /// Counts both cooldowns down by one per call and stops at zero, so a cooldown of 3 reaches
        /// 0 after three ticks.
        /// </summary>
        public void Tick()
        {
            if (_permitAuctionCooldown > 0)
            {
                --_permitAuctionCooldown;
            }

            if (_permitPurchaseCooldown > 0)
            {
                --_permitPurchaseCooldown;
            }
        }
    }
}
