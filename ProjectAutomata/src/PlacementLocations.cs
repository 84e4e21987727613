/*
 * Defines the map areas in which AI placements may be sought. Each area lists hotspot tiles as
 * starting points and answers Contains for a tile relative to a hotspot. Dispose clears the
 * hotspots. The variants bound the area by a placed module owner's range, by the range a prefab
 * would have at a given tile, by a region, by a warehouse's range, or by a region limited to a
 * distance around matching resource sites.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class ModuleOwnerPlacementArea : PlacementArea {
        public ModuleOwner moduleOwner { get; }

        public ModuleOwnerPlacementArea(ModuleOwner moduleOwner) {
            this.moduleOwner = moduleOwner;
            // The building's tile is the only hotspot. Contains ignores the hotspot and asks the
            // module owner's own range check.
            hotspots.Add(this.moduleOwner.building.tile);
        }
        
        public override bool Contains(int tile, int hotspot) => moduleOwner.IsWithinRange(tile);
    }
    
    public class NotPlacedModuleOwnerPlacementArea : PlacementArea {
        public ModuleOwner prefabModuleOwner { get; }
        public int prefabTile { get; }

        public NotPlacedModuleOwnerPlacementArea(Building prefab, int prefabTile) {
            prefabModuleOwner = prefab.moduleOwner;
            this.prefabTile = prefabTile;
            hotspots.Add(this.prefabTile);
        }

        /// <summary>
        /// Range is measured from the tile where the prefab would stand, since no placed building
        /// exists yet.
        /// </summary>
        public override bool Contains(int tile, int hotspot) => prefabModuleOwner.IsWithinRange(prefabTile, tile);
    }
    public abstract class PlacementArea : IPlacementArea {
        public List<int> hotspots { get; } = new List<int>();

        public abstract bool Contains(int tile, int hotspot);

        public virtual void Dispose() {
            hotspots.Clear();
        }
    }
    
    public class RegionPlacementArea : PlacementArea {
        public Region region { get; }
        public int center { get; }

        public RegionPlacementArea(Region region, int center = -1) {
            this.region = region;
            // A negative center, the default, falls back to the region's center tile.
            hotspots.Add(center >= 0 ? center : this.region.center);
        }
        
        public override bool Contains(int tile, int hotspot) => region.ContainsTile(tile);
    }

    public class ResourcePlacementArea : PlacementArea {
        public Region region { get; }
        public Warehouse warehouse { get; }
        public ModuleOwner moduleOwner { get; }
        public ProductDefinition resource { get; }
        
        private int _radiusSq;
        
        public ResourcePlacementArea(Region region, Warehouse warehouse, ModuleOwner moduleOwner, ProductDefinition resource) {
            this.region = region;
            this.warehouse = warehouse;
            this.resource = resource;
            this.moduleOwner = moduleOwner;
            
            // Starts at int.MinValue and is raised only by resource sites whose product matches.
            int maxRadius = int.MinValue;
            
            foreach (ResourceSite resourceSite in this.region.resourceSites) {
                if (resourceSite.product == resource) {
                    hotspots.Add(resourceSite.center);
                    maxRadius = Mathf.Max(maxRadius, resourceSite.radius.max);
                }
            }
            
            if (hotspots.Count > 0) {
                int warehouseTile = this.warehouse.building.tile;
                // Hotspots are sorted nearest to the warehouse first.
                hotspots.Sort((x, y) => {
                    float a = Tile.DistanceSq(x, warehouseTile);
                    float b = Tile.DistanceSq(y, warehouseTile);
                    return a.CompareTo(b);
                });

                // Squared so it can be compared with DistanceSq directly. Example: a site radius
                // of 10 plus a module owner radius of 5 gives 15, stored as 225.
                _radiusSq = maxRadius + moduleOwner.radius;
                _radiusSq *= _radiusSq;
            } else {
                // With no matching site, the warehouse tile becomes the hotspot and the distance
                // limit is removed, so only region membership counts.
                hotspots.Add(this.warehouse.building.tile);
                _radiusSq = int.MaxValue;
            }
        }
        
        /// <summary>
        /// A tile must lie in the region and also within the radius of the particular hotspot being
        /// searched.
        /// </summary>
        public override bool Contains(int tile, int hotspot) =>
            region.ContainsTile(tile) && Tile.DistanceSq(tile, hotspot) <= _radiusSq;
    }
    
    public class WarehousePlacementArea : PlacementArea {
        public Warehouse warehouse { get; }
        
        public WarehousePlacementArea(Warehouse warehouse) {
            this.warehouse = warehouse;
            hotspots.Add(this.warehouse.building.tile);
        }
        
        public override bool Contains(int tile, int hotspot) => warehouse.IsWithinRange(tile);
    }
}
