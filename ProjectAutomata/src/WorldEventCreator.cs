/*
 * Builds static world events from their data for a given actor, drawing both events and effects
 * from pools. CreateStaticEvent checks catalysts and picks the difficulty, duration and region. It
 * then creates one effect per difficulty effect, plus any additional ones, filling each from build
 * settings or cached filters. An event is returned only when it was forced or at least one effect
 * validated; otherwise the event and its effects go back to the pools. The creation parameters are
 * recycled before every return, and RecycleEvent is how WorldEventAgent.EndEvent hands finished
 * events back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils = ProjectAutomata.Utils;

namespace ProjectAutomata
{
    public static class WorldEventCreator
    {
        /// <summary>
        /// Starting sizes of the event and effect pools; the event size is also used as the growth
        /// step for both pools.
        /// </summary>
        private const int EVENT_POOL_CAPACITY = 16;
        private const int EFFECT_POOL_CAPACITY = 64;
        /// <summary>
        /// Holds the candidate objects for each filter; it is filled by InitializeFilterCache and
        /// read by the generic PopulateEffect.
        /// </summary>
        private static readonly WorldEventFilterCache _filterCache = new WorldEventFilterCache();

        /// <summary>
        /// The pool is built with each event's own Recycle method as its reset.
        /// </summary>
        private static readonly Pool<StaticWorldEvent> _eventPool = new Pool<StaticWorldEvent>(initialCapacity: EVENT_POOL_CAPACITY, recycle: e => e.Recycle());

        private static readonly Pool<WorldEventEffect> _effectPool =
            new Pool<WorldEventEffect>(initialCapacity: EFFECT_POOL_CAPACITY, recycle: effect => effect.Recycle());

        /// <summary>
        /// Created filter cache for selected event datas and difficulty. Used to speed up repeat filtering.
        /// </summary>
        public static void InitializeFilterCache(
            IEnumerable<StaticWorldEventData> staticData, IEnumerable<DynamicWorldEventData> dynamicData, int difficulty)
        {
            _filterCache.Initialize(staticData, dynamicData, difficulty);
        }

        /// <summary>
        /// Creates static event. If player doesn't have catalysts for event, the method won't create anything.
        /// </summary>
        /// <param name="data">Static data.</param>
        /// <param name="actor">Actor, which the event applies to.</param>
        /// <param name="parameters">Creation parameters. If the region in them is null, region will be chosen at random.</param>
        /// <returns>Static world event, or null, if event is filtered.</returns>
        public static StaticWorldEvent CreateStaticEvent(StaticWorldEventData data, IActor actor, WorldEventCreationParams parameters = null)
        {
            // A pooled default parameters object is used when none is passed. Either way it is
            // recycled before the method returns, so a caller must not reuse the object it passed.
            if (parameters is null)
            {
                parameters = WorldEventCreationParams.GetFromPool();
            }

            // forceEvent skips the catalyst check.
            bool validCatalysts = parameters.forceEvent || WorldEventCatalystsChecker.PlayerHasAllNeededCatalysts(data);

            if (!validCatalysts)
            {
                WorldEventCreationParams.RecycleInPool(parameters);
                return null;
            }

            // A difficulty set in the parameters takes precedence over the world's event
            // difficulty.
            int difficulty = parameters.difficulty ?? ManagerBehaviour<GameParametersManager>.instance.difficulty.eventDifficulty;
            WorldEventDataDifficulty difficultyData = data.GetDifficulty(difficulty);

            StaticWorldEvent worldEvent = _eventPool.Get(growCount: EVENT_POOL_CAPACITY);

            // Permanent events get int.MaxValue days. Otherwise the int form of Random.Range
            // excludes its upper bound, hence the +1: min 10 and max 20 give 10 to 20, and a base
            // of 15 with durationMult 1.5 truncates to 22.
            int duration = int.MaxValue;
            if (!parameters.permanent)
            {
                int durationBase = parameters.duration ?? UnityEngine.Random.Range(difficultyData.durationMin, difficultyData.durationMax + 1);
                duration = (int)(durationBase * parameters.durationMult);
            }

            // Without a given region, one is picked at random, limited to regions holding player
            // buildings unless the event is forced; the result can be null when the player has no
            // buildings.
            Region region = parameters.region;
            if (region == null)
            {
                region = GetRandomRegion(onlyWithPlayerBuildings: !parameters.forceEvent);
            }

            worldEvent.Initialize(data, duration, region, actor);

            // A forced event counts as valid even if none of its effects validate.
            bool hasValidEffect = parameters.forceEvent;
            for (int i = 0; i < difficultyData.effects.Count; i++)
            {
                WorldEventEffect worldEventEffect;
                WorldEventEffectBuildSettings buildSettings;
                // Build settings line up with the difficulty effects by index; effects past the
                // end of settings get empty settings.
                if (parameters.settings != null && i < parameters.settings.Length)
                {
                    buildSettings = parameters.settings[i];
                }
                else
                {
                    buildSettings = new WorldEventEffectBuildSettings();
                }

                // An effect is kept even when its population did not validate; only a region
                // effect with no region comes back null.
                hasValidEffect |= CreateEffect(difficultyData.effects[i], worldEvent.region, buildSettings, parameters.forceEvent, parameters.modifierMult, out worldEventEffect);
                if (worldEventEffect != null)
                {
                    worldEvent.effects.Add(worldEventEffect);
                }
            }

            if (parameters.additionalEffects != null)
            {
                foreach (var effectData in parameters.additionalEffects)
                {
                    WorldEventEffect worldEventEffect;
                    // Additional effects ignore both the modifier multiplier and the build
                    // settings.
                    hasValidEffect |= CreateEffect(effectData, worldEvent.region, new WorldEventEffectBuildSettings(), parameters.forceEvent, 1f, out worldEventEffect);
                    if (worldEventEffect != null)
                    {
                        worldEvent.effects.Add(worldEventEffect);
                    }
                }
            }

            // Recycled before the validity check so that both outcomes return the parameters to
            // their pool.
            WorldEventCreationParams.RecycleInPool(parameters);

            if (!hasValidEffect)
            {
                foreach (var effect in worldEvent.effects)
                {
                    _effectPool.Recycle(effect);
                }

                // Cleared after each effect is recycled so that RecycleEvent below does not return
                // them to the pool a second time.
                worldEvent.effects.Clear();

                RecycleEvent(worldEvent);
                return null;
            }

            return worldEvent;
        }

        /// <summary>
        /// Returns each effect and then the event itself to their pools.
        /// </summary>
        public static void RecycleEvent(StaticWorldEvent e)
        {
            foreach (var effect in e.effects)
            {
                _effectPool.Recycle(effect);
            }

            _eventPool.Recycle(e);
        }

        /// <summary>
        /// Takes a pooled effect and sets its data and multiplier before filling it. When
        /// population fails it returns false but still hands back the effect; an effect filtered to
        /// a region is discarded and set to null when no region is known.
        /// </summary>
        private static bool CreateEffect(WorldEventEffectData data, Region region, WorldEventEffectBuildSettings settings, bool forceEvent, float modifierMult, out WorldEventEffect effect)
        {
            effect = _effectPool.Get(EVENT_POOL_CAPACITY);
            effect.data = data;
            effect.modifierMultiplier = modifierMult;

            if (!PopulateEffect(data, effect, settings, forceEvent))
            {
                return false;
            }

            if (data.whereFilter is WorldEventEffectWhereFilter.Region)
            {
                if (region == null)
                {
                    _effectPool.Recycle(effect);
                    effect = null;
                    return false;
                }

                effect.region = region;
            }

            return true;
        }

        /// <summary>
        /// Collects candidate regions in a pooled set, then picks one uniformly. Returns null when
        /// the set is empty, for example when onlyWithPlayerBuildings is true and the player owns
        /// no buildings.
        /// </summary>
        public static Region GetRandomRegion(bool onlyWithPlayerBuildings)
        {
            Region region = null;
            var regions = HashSetPool<Region>.Get();
            if (onlyWithPlayerBuildings)
            {
                foreach (var building in Player.activeActor.buildings)
                {
                    regions.Add(building.region);
                    // Stops scanning buildings once every region is already in the set.
                    if (regions.Count == ManagerBehaviour<RegionManager>.instance.regionCount)
                    {
                        break;
                    }
                }
            }
            else
            {
                foreach (var r in ManagerBehaviour<RegionManager>.instance.regions)
                {
                    regions.Add(r);
                }
            }

            if (regions.Count > 0)
            {
                // HashSet has no indexer, so the index counts down during enumeration: with 3
                // regions and index 2, the third region enumerated is chosen.
                int regionIndex = UnityEngine.Random.Range(0, regions.Count);
                foreach (var r in regions)
                {
                    if (regionIndex-- == 0)
                    {
                        region = r;
                        break;
                    }
                }
            }

            HashSetPool<Region>.Return(regions);
            return region;
        }

        /// <summary>
        /// Fills the effect's targets according to its type. Objects given in build settings are
        /// used as they are and always count as valid; otherwise the cached filter decides. Types
        /// with no case here need no targets and count as valid.
        /// </summary>
        private static bool PopulateEffect(
            WorldEventEffectData data,
            WorldEventEffect effect,
            WorldEventEffectBuildSettings settings,
            bool forceEvent)
        {
            switch (data.type)
            {
                case WorldEventEffectType.ProductPrice:
                case WorldEventEffectType.Demand:
                {
                    if (settings.products != null)
                    {
                        Utils.AddRange(effect.products, settings.products);
                        return true;
                    }

                    return PopulateEffect(data.productFilter, effect.products);
                }

                case WorldEventEffectType.BuildingEfficiency:
                case WorldEventEffectType.Upkeep:
                case WorldEventEffectType.Pollution:
                case WorldEventEffectType.PollutionRate:
                {
                    if (settings.buildings != null)
                    {
                        Utils.AddRange(effect.buildings, settings.buildings);
                        return true;
                    }

                    // A building validates only if the active player's building collection
                    // contains it.
                    return PopulateEffect(data.buildingFilter, effect.buildings, IsBuildingBuiltByPlayer);
                }

                case WorldEventEffectType.DispatchCost:
                case WorldEventEffectType.NetworkSpeed:
                {
                    // The network name is copied from the filter, and the effect is valid only
                    // when that name is non-empty.
                    return !string.IsNullOrEmpty(effect.network = data.networkFilter.network);
                }

                case WorldEventEffectType.RecipeProduction:
                {
                    // Forcing drops the requirement that one of the player's buildings is
                    // currently making the recipe.
                    System.Func<Recipe, bool> condition = forceEvent ? null : new System.Func<Recipe, bool>(CanMakeRecipe);
                    if (settings.recipes != null)
                    {
                        Utils.AddRange(effect.recipes, settings.recipes);
                        return true;
                    }

                    return PopulateEffect(data.recipeFilter, effect.recipes, condition);
                }

                case WorldEventEffectType.BuildingCost:
                {
                    if (settings.buildings != null)
                    {
                        Utils.AddRange(effect.buildings, settings.buildings);
                        return true;
                    }

                    // Building cost effects apply no validation, so any filtered building counts
                    // as valid.
                    return PopulateEffect(data.buildingFilter, effect.buildings);
                }

                case WorldEventEffectType.Fine:
                {
                    // Valid only while the active player can take another fine loan.
                    return Player.activeActor.loans.CanTakeNewLoan(LoanType.FINE);
                }

                default:
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Reads the cached candidates for the filter and copies those passing validate, or all of
        /// them when validate is null, into a pooled list. It then adds targets according to
        /// filter.amount and returns whether any candidate passed validation, regardless of what
        /// was added.
        /// </summary>
        private static bool PopulateEffect<T>(
            WorldEventEffectFilterWithAmount filter,
            ICollection<T> filtered,
            Func<T, bool> validate = null) where T : class
        {
            var filteredObjects = _filterCache[filter];

            var validFilteredObjects = ListPool<object>.Get();
            if (validate is null)
            {
                validFilteredObjects.AddRange(filteredObjects);
            }
            else
            {
                foreach (T obj in filteredObjects)
                {
                    if (validate(obj))
                    {
                        validFilteredObjects.Add(obj);
                    }
                }
            }

            switch (filter.amount)
            {

                case WorldEventEffectFilterAmount.All:
                {
                    // All adds every cached candidate, including those that failed validation.
                    foreach (T obj in filteredObjects)
                    {
                        filtered.Add(obj);
                    }

                    break;
                }

                case WorldEventEffectFilterAmount.OneRandomElement:
                {
                    // Falls back to unvalidated objects when none pass. An empty filter list adds
                    // nothing.
                    List<object> list = validFilteredObjects.Count > 0 ? validFilteredObjects : filteredObjects;
                    if (list.Count > 0)
                    {
                        filtered.Add((T)list[UnityEngine.Random.Range(0, list.Count)]);
                    }
                    break;
                }

                default:
                {
                    // An unknown amount adds nothing and only logs an error.
                    Debug.LogError("No filter logic for amount: " + filter.amount);
                    break;
                }
            }

            bool anyfilteredObjectsValidated = validFilteredObjects.Count > 0;
            ListPool<object>.Return(validFilteredObjects);

            return anyfilteredObjectsValidated;
        }

        /// <summary>
        /// Checks the active player's buildings, not the event's actor.
        /// </summary>
        private static bool IsBuildingBuiltByPlayer(Building building)
        {
            var buildings = Player.activeActor.buildings;
            return buildings.Contains(building);
        }

        /// <summary>
        /// True if any recipe user among the player's buildings has a current recipe whose result
        /// includes the product.
        /// </summary>
        private static bool IsProductProduced(ProductDefinition product)
        {
            var buildings = Player.activeActor.buildings;
            foreach (var user in buildings.recipeUsers)
            {
                if (user.currentRecipe.result.Count(product) > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares the recipe by reference against each recipe user's current recipe.
        /// </summary>
        private static bool CanMakeRecipe(Recipe recipe)
        {
            var buildings = Player.activeActor.buildings;
            foreach (var user in buildings.recipeUsers)
            {
                if (user.currentRecipe == recipe)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
