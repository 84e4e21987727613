/*
 * Works out, for each effect filter named by the world event data, the list of assets that filter
 * targets, and stores that list keyed by the filter object. Initialize walks the effects of every
 * static event at one difficulty, then the positive and negative additional effects of every
 * dynamic event. Each effect goes through PopulateFilter, which picks product, building or recipe
 * matching by effect type. One HashSet, shared across that matching, keeps each target from
 * entering a list twice and is cleared after each effect. The static Needs helpers group effect
 * types the same way PopulateFilter's switch does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UnityEngine;


namespace ProjectAutomata
{
    public class WorldEventFilterCache
    {
      private readonly Dictionary<WorldEventEffectFilter, List<object>> _filterCache = new Dictionary<WorldEventEffectFilter, List<object>>(FILTER_CACHE_CAPACITY);
      private const int FILTER_CACHE_CAPACITY = 1024;

      /// <summary>
      /// The Dictionary indexer throws KeyNotFoundException for a filter that no processed effect
      /// stored, so Initialize must have seen an effect using this filter.
      /// </summary>
      public List<object> this[WorldEventEffectFilter filter]
      {
        get
        {
          return this._filterCache[filter];
        }
      }

      /// <summary>
      /// The cache is not cleared here. Calling it again, for example once per difficulty, adds
      /// entries, and a filter met again gets the list from the latest effect processed.
      /// </summary>
      public void Initialize(IEnumerable<StaticWorldEventData> staticData, IEnumerable<DynamicWorldEventData> dynamicData, int difficulty)
      {
        HashSet<object> duplicateCheck = new HashSet<object>();
        foreach (StaticWorldEventData staticWorldEventData in staticData)
        {
          foreach (WorldEventEffectData effect in staticWorldEventData.GetDifficulty(difficulty).effects)
            this.PopulateFilter(effect, duplicateCheck);
        }
        foreach (DynamicWorldEventData dynamicWorldEventData in dynamicData)
        {
          foreach (WorldEventEffectData effect in dynamicWorldEventData.GetAddionalEffects(DynamicWorldEventData.DynamicEffectType.POSITIVE))
            this.PopulateFilter(effect, duplicateCheck);
          foreach (WorldEventEffectData effect in dynamicWorldEventData.GetAddionalEffects(DynamicWorldEventData.DynamicEffectType.NEGATIVE))
            this.PopulateFilter(effect, duplicateCheck);
        }
      }

      /// <summary>
      /// Effect types outside the switch leave the filter null and store nothing. Product types
      /// store the list under productFilter, even though products reached through buildingFilter
      /// are in it too.
      /// </summary>
      private void PopulateFilter(WorldEventEffectData effect, HashSet<object> duplicateCheck)
      {
        List<object> targets = new List<object>();
        WorldEventEffectFilter worldEventEffectFilter = null;
        switch (effect.type)
        {
          case WorldEventEffectType.ProductPrice:
          case WorldEventEffectType.Demand:
            this.FilterProduct(effect, targets, duplicateCheck);
            worldEventEffectFilter = effect.productFilter;
            break;
          case WorldEventEffectType.BuildingEfficiency:
          case WorldEventEffectType.Upkeep:
          case WorldEventEffectType.BuildingCost:
            this.FilterBuilding(effect.buildingFilter, targets, duplicateCheck);
            worldEventEffectFilter = effect.buildingFilter;
            break;
          case WorldEventEffectType.RecipeProduction:
            this.FilterRecipe(effect, targets, duplicateCheck);
            worldEventEffectFilter = effect.recipeFilter;
            break;
          case WorldEventEffectType.Pollution:
          case WorldEventEffectType.PollutionRate:
            this.FilterBuilding(effect.buildingFilter, targets, duplicateCheck);
            worldEventEffectFilter = effect.buildingFilter;
            break;
        }
        if (worldEventEffectFilter != null)
          this._filterCache[worldEventEffectFilter] = targets;
        // Clearing here keeps one effect's targets from suppressing the same targets in the next
        // effect's list.
        duplicateCheck.Clear();
      }

      /// <summary>
      /// The list is filled in three passes: the explicit fromProducts, every product asset
      /// accepted by productFilter.FilterProduct, and the result products of recipes available to
      /// buildings that buildingFilter matches. buildingFilter must be non-null because
      /// FilterBuilding reads it.
      /// </summary>
      private void FilterProduct(WorldEventEffectData effect, List<object> cache, HashSet<object> duplicateCheck)
      {
        // Explicit products are added even when FilterProduct would reject them.
        if (!effect.productFilter.fromAll)
        {
          foreach (ProductDefinition fromProduct in effect.productFilter.fromProducts)
          {
            cache.Add(fromProduct);
            duplicateCheck.Add(fromProduct);
          }
        }
        // Filter-matched products are added to the duplicate set, so the building-recipe step
        // below does not add them a second time.
        foreach (ProductDefinition definition in GameData.instance.GetAssetsRO(typeof (ProductDefinition)))
        {
          if (!duplicateCheck.Contains(definition) && effect.productFilter.FilterProduct(definition))
          {
            cache.Add(definition);
            duplicateCheck.Add(definition);
          }
        }
        // Matched buildings go into a pooled scratch list, not the cache, so only their recipes'
        // output products reach this effect's list. The list is returned to the pool at the end.
        List<object> matchedBuildings = ListPool<object>.Get();
        this.FilterBuilding(effect.buildingFilter, matchedBuildings, duplicateCheck);
        foreach (Building building in matchedBuildings)
        {
          if (building.recipeUser != null)
          {
            foreach (Recipe availableRecipe in building.recipeUser.availableRecipes)
            {
              foreach (Product product in availableRecipe.result)
              {
                if (!duplicateCheck.Contains(product.definition))
                {
                  cache.Add(product.definition);
                  duplicateCheck.Add(product.definition);
                }
              }
            }
          }
        }
        ListPool<object>.Return(matchedBuildings);
      }

      /// <summary>
      /// With fromAll, every Recipe asset is added without the duplicate check. Otherwise the
      /// explicit recipes come first, then the recipes RecipeDatabase returns for each listed
      /// result product, then those returned for any product carrying one of the listed tags.
      /// </summary>
      private void FilterRecipe(WorldEventEffectData effect, List<object> cache, HashSet<object> duplicateCheck)
      {
        if (effect.recipeFilter.fromAll)
        {
          cache.AddRange(Enumerable.Cast<Recipe>(GameData.instance.GetAssetsRO(typeof (Recipe))));
        }
        else
        {
          cache.AddRange(effect.recipeFilter.fromRecipes);
          Utils.AddRange<object>(duplicateCheck, effect.recipeFilter.fromRecipes);
          List<Recipe> recipeList = ListPool<Recipe>.Get();
          foreach (ProductDefinition resultProduct in effect.recipeFilter.resultProducts)
          {
            foreach (Recipe usingRecipe in RecipeDatabase.instance.GetRecipesWhereProductIsUsed(resultProduct))
              recipeList.Add(usingRecipe);
          }
          List<ProductDefinition> productDefinitionList = ListPool<ProductDefinition>.Get();
          GameData.instance.GetAssets<ProductDefinition>(productDefinitionList);
          foreach (ProductDefinition productDefinition in productDefinitionList)
          {
            // A null tag list skips the tag pass entirely. An empty list simply matches no
            // product.
            if (effect.recipeFilter.resultProductsTags != null)
            {
              foreach (ProductTag resultProductTag in effect.recipeFilter.resultProductsTags)
              {
                if (productDefinition.tags.Contains(resultProductTag))
                {
                  foreach (Recipe usingRecipe in RecipeDatabase.instance.GetRecipesWhereProductIsUsed(productDefinition))
                    recipeList.Add(usingRecipe);
                  // Stops at the first matching tag, so a product with two listed tags is looked
                  // up only once.
                  break;
                }
              }
            }
          }
          // One recipe can be returned for several products, and it may already be an explicit
          // recipe, so only recipes not yet in duplicateCheck are added.
          foreach (Recipe recipe in recipeList)
          {
            if (!duplicateCheck.Contains(recipe))
            {
              cache.Add(recipe);
              duplicateCheck.Add(recipe);
            }
          }
          ListPool<Recipe>.Return(recipeList);
          ListPool<ProductDefinition>.Return(productDefinitionList);
        }
      }

      /// <summary>
      /// Explicit fromBuildings are added and marked in duplicateCheck. Then every building asset
      /// not yet marked is added when fromAll is set or it has any of fromTags; with fromAll the
      /// explicit list is skipped. These later matches are not marked.
      /// </summary>
      private void FilterBuilding(WorldEventBuildingFilter filter, List<object> cache, HashSet<object> duplicateCheck)
      {
        if (!filter.fromAll)
        {
          foreach (Building fromBuilding in filter.fromBuildings)
          {
            cache.Add(fromBuilding);
            duplicateCheck.Add(fromBuilding);
          }
        }
        foreach (Building building in GameData.instance.GetAssets<Building>((List<Building>) null))
        {
          if (!duplicateCheck.Contains(building) && (filter.fromAll || building.HasAnyTag(filter.fromTags)))
            cache.Add(building);
        }
        // Exclusions run last, so they win over both explicit and tag matches. List.Remove drops
        // only the first occurrence of each excepted building.
        if (filter.exceptBuildings == null)
          return;
        foreach (Building exceptBuilding in filter.exceptBuildings)
          cache.Remove(exceptBuilding);
      }

      /// <summary>
      /// Needed before a fresh Initialize if stale filters must not remain, since Initialize only
      /// adds or overwrites entries.
      /// </summary>
      public void Clear()
      {
        this._filterCache.Clear();
      }

      /// <summary>
      /// ProductPrice and Demand are the two types PopulateFilter routes to FilterProduct.
      /// </summary>
      public static bool NeedsProducts(WorldEventEffectType type)
      {
        int needsProducts;
        switch (type)
        {
          case WorldEventEffectType.ProductPrice:
          case WorldEventEffectType.Demand:
            needsProducts = 1;
            break;
          default:
            needsProducts = 0;
            break;
        }
        return needsProducts != 0;
      }

      /// <summary>
      /// RecipeProduction is the only type PopulateFilter routes to FilterRecipe.
      /// </summary>
      public static bool NeedsRecipes(WorldEventEffectType type)
      {
        if (type == WorldEventEffectType.RecipeProduction)
          return true;
        return false;
      }

      /// <summary>
      /// These five types are the ones PopulateFilter matches through buildingFilter.
      /// </summary>
      public static bool NeedsBuildings(WorldEventEffectType type)
      {
        switch (type)
        {
          case WorldEventEffectType.BuildingEfficiency:
          case WorldEventEffectType.Upkeep:
          case WorldEventEffectType.BuildingCost:
          case WorldEventEffectType.Pollution:
          case WorldEventEffectType.PollutionRate:
            return true;
          default:
            return false;
        }
      }
    }
}
