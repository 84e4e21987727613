/*
 * Keeps one RegionZones record per region for an AI player and routes building work into those
 * zones. When a build request from the player's building queue finishes, a success is credited to
 * the zone's production tracker and a failure is remembered on the zone. Production and
 * consumption figures are summed over the player's owned regions whose zones are ready, and
 * planning helpers check raw-resource availability and pick the industrial or rural zone for a
 * product. A region must be added with AddRegion before its zones can be queried, and saving
 * flattens the region lookup into a list that AfterSavegameLoad turns back into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class AiPlayerZoneManager : AiPlayerComponent, IProductionTracker
    {
        public RegionZonesEvaluationParameters evaluationParameters;
        [GameDataObjectProperty(typeof(ProductCategory))]
        public ProductCategory rawResourceCategory;

        [GameDataObjectProperty(typeof(BuildingCategory))]
        public List<BuildingCategory> producerCategories;

        [GameDataObjectProperty(typeof(ProductCategory))]
        public List<ProductCategory> industrialProducts;

        [GameDataObjectProperty(typeof(ProductCategory))]
        public List<ProductCategory> ruralProducts;

        /// <summary>
        /// Filled only by OnSavegameSerialize and set back to null after load, so outside saving
        /// and loading it holds nothing useful.
        /// </summary>
        [SavegameSerialized] private List<RegionZones> _savegameZones;

        /// <summary>
        /// The working lookup, keyed by region. It is not serialized itself and is rebuilt from
        /// _savegameZones after a load.
        /// </summary>
        private Dictionary<Region, RegionZones> _zones = new Dictionary<Region, RegionZones>();

        public override void OnActorAwake(IActor actor)
        {
            // The cast requires the owning actor to be an AiPlayer; any other actor type throws
            // InvalidCastException here.
            base.OnActorAwake(actor);
            ((AiPlayer) this.actor).buildingQueue.requestHandled += OnBuildingQueueRequestHandled;
        }

        private void OnBuildingQueueRequestHandled(BuildingQueueRequestHandledDelegateArgs args)
        {
            var zone = args.context.zone;
            if (zone == null)
            {
                // Was not built from zones
                return;
            }

            if (args.state == BuildingQueueRequestState.SUCCEEDED)
            {
                // Only successful builds reach the zone's production tracker, so its figures
                // reflect buildings that actually exist.
                zone.productionTracker.OnBuiltInZone(args.building);
            }
            else
            {
                var hub = args.context.hub;
                // A hub that is not null in C# but compares as false has been destroyed in Unity,
                // so the failure is ignored.
                if ((object)hub != null && !hub)
                {
                    return;
                }

                // The producer flag and the owning module of the hub go with the failure record;
                // hub?.moduleOwner is null when there was no hub.
                bool isProducer = args.prefab.category.IsInAnyCategory(producerCategories);

                zone.RememberCouldNotBuild(args.prefab, args.context.warehouse, hub?.moduleOwner, isProducer);
            }
        }

        #region API

        public void AddRegion(Region region)
        {
            // Adding a region twice is a logic error and throws.
            if (_zones.ContainsKey(region))
            {
                // We already know this region?!
                throw new InvalidOperationException();
            }

            // Setup runs before the zones are stored, but queries still skip them until
            // zones.ready is true.
            var zones = new RegionZones(region);
            zones.Setup(evaluationParameters);
            _zones.Add(region, zones);
        }

        public void RemoveRegion(Region region)
        {
            // Removing a region that was never added does nothing, unlike AddRegion, which throws
            // on a repeat.
            if (_zones.TryGetValue(region, out RegionZones zones))
            {
                zones.CleanUp();
                _zones.Remove(region);
            }
        }

        public bool TryGetZones(Region region, out RegionZones zones)
        {
            return _zones.TryGetValue(region, out zones);
        }

        public bool TryGetZonesIfReady(Region region, out RegionZones zones)
        {
            // Zones that exist but are not ready count as missing.
            return TryGetZones(region, out zones) && zones.ready;
        }

        /// <summary>
        /// The three daily figures share AggregateZones and differ only in the per-zone call. Two
        /// ready owned regions producing 3 and 5 a day give 8.
        /// </summary>
        public float GetDailyProduction(ProductDefinition product)
        {
            return AggregateZones(product, (x, y) => x.GetDailyProduction(y));
        }

        public float GetDailyConsumption(ProductDefinition product)
        {
            return AggregateZones(product, (x, y) => x.GetDailyConsumption(y));
        }

        public float GetDailyNetProduction(ProductDefinition product)
        {
            return AggregateZones(product, (x, y) => x.GetDailyNetProduction(y));
        }

        /// <summary>
        /// Sums the value over the player's owned regions that have ready zones. The result is 0
        /// when none are ready.
        /// </summary>
        private float AggregateZones(ProductDefinition product, Func<RegionZones, ProductDefinition, float> func)
        {
            var value = 0f;
            // Zones of regions the player no longer owns are kept in _zones but left out of every
            // sum.
            foreach (var region in player.ownedRegions)
            {
                if (TryGetZonesIfReady(region, out var zone))
                {
                    value += func(zone, product);
                }
            }

            return value;
        }

        #endregion

        #region Debug

        private void OnDrawGizmos()
        {
            var oldColor = Gizmos.color;
            foreach (var zone in _zones.Values)
            {
                if (zone.ready)
                {
                    Gizmos.color = Color.blue;
                    // Each column is 5 tall and raised by 2.5, so its base sits on the zone's
                    // centre; blue marks the industrial centre and red the rural one.
                    Gizmos.DrawCube(World.Pos(zone.industrialCenter) + 2.5f*Vector3.up, new Vector3(0.5f, 5, 0.5f));

                    Gizmos.color = Color.red;
                    Gizmos.DrawCube(World.Pos(zone.ruralCenter) + 2.5f*Vector3.up, new Vector3(0.5f, 5, 0.5f));
                }
            }

            // The previous gizmo colour is restored so other gizmo drawing is unaffected.
            Gizmos.color = oldColor;
        }

        private void OnDrawGizmosSelected()
        {
            foreach (var kvp in _zones)
            {
                // Unlike OnDrawGizmos, this draws for every zone, ready or not.
                kvp.Value.DrawValidCenterGizmos();
            }
        }

        #endregion

        #region Planning

        /// <summary>
        /// Checks recursively through the first recipe only. The result is false when a product has
        /// no recipe.
        /// </summary>
        public bool HasRequiredResources(ProductDefinition product)
        {
            // A raw resource counts when any owned region has it available. If the first recipe
            // for X needs raw A and crafted B, and B's first recipe needs raw C, then both A and C
            // must be available.
            if (IsRawResource(product))
            {
                return HasResource(product);
            }

            var recipes = RecipeDatabase.instance.GetRecipes(product);
            if (!recipes.notNull || recipes.count == 0)
            {
                return false;
            }

            // Only the first recipe is followed, so products that have other recipes are judged on
            // that one alone.
            foreach (var ingredient in recipes[0].ingredients)
            {
                if (!HasRequiredResources(ingredient.definition))
                {
                    return false;
                }
            }

            return true;
        }

        private bool HasResource(ProductDefinition product)
        {
            foreach (var region in player.ownedRegions)
            {
                if (region.IsResourceAvailable(product))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsRawResource(ProductDefinition product)
        {
            return product.category.IsInCategory(rawResourceCategory);
        }

        public bool TryGetProductionZone(Region region, ProductDefinition product, out RegionZone zone)
        {
            zone = null;

            RegionZones regionZones;
            if (!TryGetZonesIfReady(region, out regionZones))
            {
                // Missing or unready zones give false instead of throwing.
                return false;
            }

            // Industrial categories are checked first, so a product listed in both sets goes to
            // the industrial zone.
            if (product.category.IsInAnyCategory(industrialProducts))
            {
                zone = regionZones.industrialZone;
                return true;
            }

            if (product.category.IsInAnyCategory(ruralProducts))
            {
                zone = regionZones.ruralZone;
                return true;
            }

            // Throws when a product is in neither the industrial nor the rural categories.
            throw new InvalidOperationException();
        }

        #endregion

        #region Savegames

        public void OnSavegameSerialize()
        {
            // Takes a snapshot of the zones at save time; the dictionary itself stays in use.
            _savegameZones = _zones.Values.ToList();
        }

        public void AfterSavegameLoad()
        {
            // Rebuilds the lookup by region. Two saved zones for the same region would make this
            // throw.
            _zones = _savegameZones.ToDictionary(x => x.region, x => x);
            _savegameZones = null;

            foreach (var rzone in _zones.Values)
            {
                // Each zone restores its own state only after the whole lookup has been rebuilt.
                rzone.AfterSavegameLoad();
            }
        }

        #endregion
    }
}
