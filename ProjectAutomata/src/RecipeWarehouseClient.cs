/*
 * Warehouse client for a building that produces through a recipe: it pulls the recipe's
 * ingredients and pushes its results. It predicts both as recurring transports at the recipe's day
 * interval. cycles is clamped to cyclesMin through cyclesMax+1, and the extra top value means
 * infinite. Needed amounts go to the base CountNeededAmountCommon with the ingredient count of one
 * batch.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

public class RecipeWarehouseClient : WarehouseClientBase, IWarehousePushPredictor, IWarehousePullPredictor
{
    public int cyclesMin = 0;
    public int cyclesMax = 3;
    
    [SerializeField]
    [SavegameSerialized]
    private int _cycles = 2;

    private LazyComponentRef<RecipeUser> _recipeUser;

    public override int cycles
    {
        get => _cycles;
        // Example with the defaults 0 and 3: setting 7 stores 4, which infiniteCycles reads as
        // infinite, and setting -1 stores 0.
        set => _cycles = Mathf.Clamp(value, cyclesMin, cyclesMax + 1);
    }

    public override bool infiniteCycles => cycles > cyclesMax;

    public RecipeUser recipeUser => _recipeUser.Get(this);
    public Recipe recipe => recipeUser?.currentRecipe;

    public override bool hasAllNeededProducts => recipeUser.isProducing;
    public override bool canPush => true;
    public override bool canPull => true;

    public override ReadOnlyList<Product> GetNeededProducts()
    {
        // With no current recipe, the initial one is set first so that recipe.ingredients below
        // can be read.
        if (!recipe)
        {
            recipeUser.SetInitialRecipe();
        }
        return new ReadOnlyList<Product>(recipe.ingredients.entries);
    }

    public override int CountNeededAmount(ProductDefinition ingredient, IActor actor)
    {
        // Needs a current recipe; unlike GetNeededProducts it does not set one.
        return CountNeededAmountCommon(ingredient, recipe.ingredients.Count(ingredient), infiniteCycles, cycles, hasAllNeededProducts);
    }

    public override void WriteMySettingsTo(object other)
    {
        ((RecipeWarehouseClient)other).cycles = cycles;
        // cycles is copied before the base copies its own settings.
        base.WriteMySettingsTo(other);
    }

    public List<PredictedRecurringTransport> GetPredictedPush(List<PredictedRecurringTransport> preAlloc = null)
    {
        // Fills the caller's list when one is given, otherwise one from the pool, and appends
        // without clearing it.
        ListPool<PredictedRecurringTransport>.GetIfNull(ref preAlloc);

        var user = recipeUser;
        if (Utils.IsNull(user))
        {
            return preAlloc;
        }
        var recipe = user.currentRecipe;
        if (!recipe)
        {
            return preAlloc;
        }
        foreach (var item in recipe.result)
        {
            // Push entries are added only while a warehouse is linked; pull entries below carry no
            // warehouse.
            if (warehouse)
            {
                preAlloc.Add(new PredictedRecurringTransport
                {
                    amount = item.amount,
                    daysInterval = recipe.gameDays,
                    definition = item.definition,
                    warehouse = warehouse
                });
            }
        }
        return preAlloc;
    }

    public List<PredictedRecurringTransport> GetPredictedPull(List<PredictedRecurringTransport> preAlloc = null)
    {
        ListPool<PredictedRecurringTransport>.GetIfNull(ref preAlloc);

        var user = recipeUser;
        if (Utils.IsNull(user))
        {
            return preAlloc;
        }
        var recipe = user.currentRecipe;
        if (!recipe)
        {
            return preAlloc;
        }
        foreach (var item in recipe.ingredients)
        {
            preAlloc.Add(new PredictedRecurringTransport
            {
                amount = item.amount,
                daysInterval = recipe.gameDays,
                definition = item.definition
            });
        }
        return preAlloc;
    }

    protected override ReadOnlyList<Product> GetSendingProducts()
    {
        // Needs a current recipe.
        return new ReadOnlyList<Product>(recipe.result.entries);
    }

    public bool HasDistributorForRecipeResult()
    {
        if (!recipe)
        {
            return false;
        }
        // False with no recipe, true for a recipe with no results, and otherwise true only if
        // every result has a distributor.
        foreach (var product in recipe.result)
        {
            if (!HasDistributorForProduct(product.definition))
            {
                return false;
            }
        }

        return true;
    }
}
