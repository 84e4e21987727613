/*
 * Brings resources back after they are used up, counting in day ends. Depleted respawnable sites
 * are queued through their depletion event, and single nodes are queued by ScheduleRespawn, which
 * also removes the node. At each day end every countdown drops by one and due entries are placed
 * again. A site is placed through a ResourceSpawner limited to region tiles around its old centre,
 * and a node goes on a random free tile near its old tile or within its site. Both queues are
 * saved with the game, with sites stored by centre tile and prefabs by asset name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class ResourceRespawnManager: ManagerBehaviour<ResourceRespawnManager>, IWorldReadyListener
    {
        [SavegameSerialized]
        List<SiteToRespawn> _sitesToRespawn =new List<SiteToRespawn>();
        [SavegameSerialized]
        List<ResourceToRespawn> _resorcesToRespawn=new List<ResourceToRespawn>();
        public ResourceSpawner resourceSpawner { get; private set; }
        /// <summary>
        /// Passed to every ResourceSpawner: the minimum water depth for water placements and the
        /// number of failed centre attempts allowed.
        /// </summary>
        public int minWaterDepth = 3;
        public int panic = 100;

        protected override void InitializeSingletonInstance()
        {
            base.InitializeSingletonInstance();
            resourceSpawner = new ResourceSpawner(minWaterDepth, panic);
        }
        /// <summary>
        /// Only sites that hold a respawnable resource at the moment the world becomes ready are
        /// subscribed.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            foreach (var region in ManagerBehaviour<RegionManager>.instance.regions)
            {
                foreach (var site in region.resourceSites)
                {
                    if (site.resource != null && site.resource.generation.respawnable)
                    {
                        site.onResourceSiteDepleted += OnResourceSiteDepleted;
                    }
                }
            }
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }

        /// <summary>
        /// respawnTime counts day ends. The original tile is recorded before the node is removed,
        /// and distanceRange bounds how far from that tile the node may come back.
        /// </summary>
        public void ScheduleRespawn(ResourceNode node, int respawnTime, RangedInt distanceRange)
        {
            _resorcesToRespawn.Add(new ResourceToRespawn()
            {
                prefab = node.prefab,
                site = node.resourceSite,
                timeLeft = respawnTime,
                originalTile = Tile.GetIndex(node.transform.position),
                distanceRange = distanceRange
            });
            ResourceNode.Remove(node);
        }

        void OnDayEnd(GameDate gd)
        {
            for (int i = 0; i < _sitesToRespawn.Count; i++)
            {
                var s = _sitesToRespawn[i];
                // SiteToRespawn is a class, so decrementing through s updates the queued entry. A
                // timeLeft of 1 fires at the next day end, and 0 or less fires at the first one.
                if (--s.timeLeft <= 0)
                {
                    // RemoveAt(i--) keeps the index on the entry that slid into this slot.
                    _sitesToRespawn.RemoveAt(i--);
                    RespawnResourceSite(s.site);
                }
            }
            for (int i = 0; i < _resorcesToRespawn.Count; i++)
            {
                var r = _resorcesToRespawn[i];
                if (--r.timeLeft <= 0)
                {
                    RespawnResource(r.prefab, r.site, r.originalTile, r.distanceRange);
                    _resorcesToRespawn.RemoveAt(i--);
                }
            }
        }

        void RespawnResource(ResourceNode prefab, ResourceSite site, int originalTile, RangedInt distanceRange)
        {
            // A negative index means no tile qualified. The respawn is then dropped, because
            // OnDayEnd removes the entry either way.
            int index = GetRespawnIndex(prefab, site, originalTile, distanceRange);
            if (index < 0)
            {
                return;
            }
            var node = ResourceNode.Create(prefab, index);
            if (site != null)
            {
                site.AddNode(node);
            }
        }

        void RespawnResourceSite(ResourceSite site)
        {
            // The spawner gets a fresh set of region tiles within the respawn radius. On success
            // the site is initialised again as new, so it gets a random amount and a label.
            bool success = new ResourceSpawner(minWaterDepth, panic, GetRespawnRange(site)).PlaceResourceSite(site);
            if (!success)
            {
                Debug.LogError($"Failed respawning resource site for {site.resource.name} in region {site.region.regionName}");
                return;
            }
            site.Initialize(site.region,false);
        }

        ICollection<int> GetRespawnRange(ResourceSite site)
        {
            RangedInt radius = site.resource.generation.respawnRadius;
            // Distances are truncated to int before the radius test. PlaceResourceSite sorts and
            // shuffles its own copy, so this order is not relied on.
            return new HashSet<int>(site.region.tiles
                .Where(t => radius.IsInRange((int)Tile.Distance(t, site.center)))
                .OrderBy(t => Random.value));
        }

        void OnResourceSiteDepleted(ResourceSite resourceSite)
        {
            // Pending node respawns for this site are dropped because the whole site is queued to
            // come back instead.
            for (int i = 0; i < _resorcesToRespawn.Count; i++)
            {
                if (_resorcesToRespawn[i].site == resourceSite)
                {
                    _resorcesToRespawn.RemoveAt(i--);
                }
            }
            _sitesToRespawn.Add(new SiteToRespawn()
            {
                site = resourceSite,
                timeLeft = resourceSite.resource.generation.respawnTime.RandomInRange()
            });
        }

        int GetRespawnIndex(ResourceNode prefab, ResourceSite site, int originalTile, RangedInt distanceRange)
        {
            // With a site, the search is centred on its centre within its radius; without one, it
            // is centred on the original tile within distanceRange. distanceRange is tested
            // against the original tile in both cases.
            int minDistance = site == null ? distanceRange.min : site.radius.min;
            int maxDistance = site == null ? distanceRange.max : site.radius.max;
            int centerTile = site == null ? originalTile : site.center;
            Vector2Int centerCoordinates = Tile.GetCoordinatesVector(centerTile);
            List<int> tiles = ListPool<int>.Get();
            // Upper bounds are exclusive, so a maxDistance of 3 scans dx and dy from -3 to 2,
            // which is 36 tiles.
            for (int dx = -maxDistance; dx < maxDistance; dx++)
            {
                for (int dy = -maxDistance; dy < maxDistance; dy++)
                {
                    var tile = Tile.GetIndex(new Vector2Int(centerCoordinates.x + dx, centerCoordinates.y + dy));
                    if (Tile.IsValidAndNotBorder(tile,1)&&
                        Tile.Distance(tile,centerTile) > minDistance &&
                        distanceRange.IsInRange((int)Tile.Distance(tile, originalTile))&&
                        World.ResourceNodes.resourceNodes[tile] == null &&
                        IsAppropriate(prefab, tile))
                    {
                        tiles.Add(tile);
                    }
                }
            }
            // RandomItem is called only when a tile qualified; -1 means none did.
            int result = tiles.Count > 0 ? tiles.RandomItem() : -1;
            ListPool<int>.Return(tiles);
            return result;
        }

        bool IsAppropriate(ResourceNode node, int offsetTile)
        {
            return node.generation.canSpawnOnWater == World.Water.IsWater(offsetTile) ||
                node.generation.canSpawnOnLand == !World.Water.IsWater(offsetTile);
        }

        static ResourceSite GetSiteFromCenter(int center)
        {
            // Logs when the region has no site at that centre and returns whatever
            // TryGetResourceSite set.
            Region region = ManagerBehaviour<RegionManager>.instance.GetRegionByTile(center);
            if (!region.TryGetResourceSite(center, out ResourceSite site))
            {
                Debug.LogError($"Unable to load resource site at tile {center} from region {region.regionName}");
            }
            return site;
        }

        [SavegameSpecialSerialized]
        class SiteToRespawn: ISavegameSerializable
        {
            public ResourceSite site;
            public int timeLeft;
            /// <summary>
            /// Deserialize reads the same fields in the same order. The site is resolved by its
            /// centre, so regions and their sites must already be loaded.
            /// </summary>
            public void Serialize(BinaryWriter writer)
            {
                writer.Write(site.center);
                writer.Write(timeLeft);
            }

            public void Deserialize(BinaryReader reader)
            {
                site = GetSiteFromCenter(reader.ReadInt32());
                timeLeft = reader.ReadInt32();
            }
        }
        [SavegameSpecialSerialized]
        class ResourceToRespawn: ISavegameSerializable
        {
            [SavegameSerialized]
            public int originalTile;
            [SavegameSerialized]
            public RangedInt distanceRange;
            [SavegameSerialized]
            public int timeLeft;

            public ResourceSite site;
            public ResourceNode prefab;
            public void Serialize(BinaryWriter writer)
            {
                writer.Write(originalTile);
                writer.Write(distanceRange.min);
                writer.Write(distanceRange.max);
                writer.Write(timeLeft);
                // -1 marks a node without a site, and Deserialize maps it back to null.
                writer.Write(site?.center ?? -1);
                writer.Write(prefab.name);
            }

            public void Deserialize(BinaryReader reader)
            {
                originalTile = reader.ReadInt32();
                distanceRange = new RangedInt(reader.ReadInt32(), reader.ReadInt32());
                timeLeft = reader.ReadInt32();
                int siteCenter = reader.ReadInt32();
                site = siteCenter > -1 ? GetSiteFromCenter(siteCenter) : null;
                // The prefab is looked up by the asset name that Serialize wrote.
                prefab = GameData.instance.GetAsset<ResourceNode>(reader.ReadString());
            }
        }

    }
}
