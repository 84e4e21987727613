/*
 * Provider structs turn typed game values into the named variables a formula expression reads.
 * Each stores its inputs in fields. When Formula.Evaluate hands it a pooled dictionary, it writes
 * them under fixed key names through the indexer, which overwrites rather than throws if a key is
 * already present. The key strings are the contract with the formula text: after renaming one, a
 * formula that still uses the old name no longer finds that variable. Formula.Evaluate takes the
 * provider as a generic type parameter, so these structs can be passed without boxing.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Five double inputs, each copied unchanged under a key spelled like its field.
    /// </summary>
    public struct DispatchCostFormulaArguments : IFormulaArgumentsProvider
    {
        public double actions;
        public double difficulty;
        /// <summary>
        /// The verbatim identifier is needed because event is a C# keyword; the dictionary key it
        /// is written under is the plain string "event".
        /// </summary>
        public double @event;
        public double stops;
        public double tiles;

        public DispatchCostFormulaArguments(
            double actions,
            double difficulty,
            double @event,
            double stops,
            double tiles)
        {
            this.actions = actions;
            this.difficulty = difficulty;
            this.@event = @event;
            this.stops = stops;
            this.tiles = tiles;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["actions"] = actions;
            arguments["difficulty"] = difficulty;
            arguments["event"] = @event;
            arguments["stops"] = stops;
            arguments["tiles"] = tiles;
        }
    }

    /// <summary>
    /// Three double inputs, each written under its own field name with no conversion.
    /// </summary>
    public struct EndGameScoreFormulaArguments : IFormulaArgumentsProvider
    {
        public double assets;
        public double difficulty;
        public double months;

        public EndGameScoreFormulaArguments(double assets, double difficulty, double months)
        {
            this.assets = assets;
            this.difficulty = difficulty;
            this.months = months;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["assets"] = assets;
            arguments["difficulty"] = difficulty;
            arguments["months"] = months;
        }
    }

    /// <summary>
    /// Besides its three stored inputs, this provider derives a fourth variable, net, each time
    /// arguments are requested.
    /// </summary>
    public struct GlobalMarketPriceModifierFormulaArguments : IFormulaArgumentsProvider
    {
        public double demand;
        public double sold;
        public double stored;

        public GlobalMarketPriceModifierFormulaArguments(double demand, double sold, double stored)
        {
            this.demand = demand;
            this.sold = sold;
            this.stored = stored;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["demand"] = demand;
            arguments["sold"] = sold;
            arguments["stored"] = stored;
            // net subtracts both sold and stored from demand. For example, demand 100, sold 30 and
            // stored 20 give 50. It goes negative when supply outruns demand: 10 - 8 - 5 is -3.
            arguments["net"] = demand - sold - stored;
        }
    }

    /// <summary>
    /// A single variable. The "tier" key is also written by the recipe-time and tech-unlock
    /// providers, each during its own evaluation.
    /// </summary>
    public struct HeadquartersFormulaArguments : IFormulaArgumentsProvider
    {
        public double tier;

        public HeadquartersFormulaArguments(double tier)
        {
            this.tier = tier;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["tier"] = tier;
        }
    }

    /// <summary>
    /// Unlike most providers here, it keeps float and int fields. GetFormulaArguments widens each
    /// to double, which is exact for every float and int value.
    /// </summary>
    public struct ProductPriceFormulaArguments : IFormulaArgumentsProvider
    {
        public float upkeep;
        public float ingredientsValue;
        public int productOutput;
        public int recipeOutput;
        public float recipeDays;

        public ProductPriceFormulaArguments(
            float upkeep,
            float ingredientsValue,
            int productOutput,
            int recipeOutput,
            float recipeDays)
        {
            this.upkeep = upkeep;
            this.ingredientsValue = ingredientsValue;
            this.productOutput = productOutput;
            this.recipeOutput = recipeOutput;
            this.recipeDays = recipeDays;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["upkeep"] = (double)upkeep;
            arguments["ingredientsValue"] = (double)ingredientsValue;
            arguments["productOutput"] = (double)productOutput;
            arguments["recipeOutput"] = (double)recipeOutput;
            arguments["recipeDays"] = (double)recipeDays;
        }
    }

    /// <summary>
    /// Two float upkeep parts, widened to double the same way as ProductPriceFormulaArguments.
    /// </summary>
    public struct ProductPriceUpkeepComponentFormulaArguments : IFormulaArgumentsProvider
    {
        public float hubUpkeep;
        public float moduleUpkeep;

        public ProductPriceUpkeepComponentFormulaArguments(float hubUpkeep, float moduleUpkeep)
        {
            this.hubUpkeep = hubUpkeep;
            this.moduleUpkeep = moduleUpkeep;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["hubUpkeep"] = (double)hubUpkeep;
            arguments["moduleUpkeep"] = (double)moduleUpkeep;
        }
    }

    /// <summary>
    /// Keeps the recipe itself and reads tier from it inside GetFormulaArguments.
    /// TechTreeUnlockFormulaArguments, by contrast, copies its tier in the constructor.
    /// </summary>
    public struct RecipeTimeFormulaArguments : IFormulaArgumentsProvider
    {
        public Recipe recipe;

        public RecipeTimeFormulaArguments(Recipe recipe)
        {
            this.recipe = recipe;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["tier"] = (double)recipe.tier;
        }
    }

    /// <summary>
    /// Two coordinate pairs, (x0, y0) and (x1, y1). The provider computes nothing from them; any
    /// distance is worked out by the formula text from these four values.
    /// </summary>
    public struct SettlementDistanceRestrictionArguments : IFormulaArgumentsProvider
    {
        public double x0;
        public double y0;
        public double x1;
        public double y1;

        public SettlementDistanceRestrictionArguments(double x0, double y0, double x1, double y1)
        {
            this.x0 = x0;
            this.y0 = y0;
            this.x1 = x1;
            this.y1 = y1;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["x0"] = x0;
            arguments["y0"] = y0;
            arguments["x1"] = x1;
            arguments["y1"] = y1;
        }
    }

    /// <summary>
    /// Two doubles, duration and population, passed under keys matching the field names.
    /// </summary>
    public struct SettlementLoanFormulaArguments : IFormulaArgumentsProvider
    {
        public double duration;
        public double population;

        public SettlementLoanFormulaArguments(double duration, double population)
        {
            this.duration = duration;
            this.population = population;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["duration"] = duration;
            arguments["population"] = population;
        }
    }

    /// <summary>
    /// Seven doubles, the most inputs of any provider in this file. Each field maps one-to-one onto
    /// a key of the same spelling, so a new shop variable needs a field, a constructor parameter
    /// and a key assignment.
    /// </summary>
    public struct ShopFormulaArguments : IFormulaArgumentsProvider
    {
        public double consumeInterval;
        public double difficulty;
        public double population;
        public double producedAmount;
        public double shopModifier;
        public double tierValue;
        public double timeToProduce;

        public ShopFormulaArguments(
            double consumeInterval,
            double difficulty,
            double population,
            double producedAmount,
            double shopModifier,
            double tierValue,
            double timeToProduce)
        {
            this.consumeInterval = consumeInterval;
            this.difficulty = difficulty;
            this.population = population;
            this.producedAmount = producedAmount;
            this.shopModifier = shopModifier;
            this.tierValue = tierValue;
            this.timeToProduce = timeToProduce;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["consumeInterval"] = consumeInterval;
            arguments["difficulty"] = difficulty;
            arguments["population"] = population;
            arguments["producedAmount"] = producedAmount;
            arguments["shopModifier"] = shopModifier;
            arguments["tierValue"] = tierValue;
            arguments["timeToProduce"] = timeToProduce;
        }
    }

    public struct TechTreeUnlockFormulaArguments : IFormulaArgumentsProvider
    {
        public double efficiency;
        public double tier;

        /// <summary>
        /// Copies unlock.tier at construction and widens the float efficiency to double. A tier
        /// change on the unlock after this point is not seen by this argument set.
        /// </summary>
        public TechTreeUnlockFormulaArguments(TechTreeUnlock unlock, float efficiency)
        {
            this.efficiency = efficiency;
            tier = unlock.tier;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["efficiency"] = efficiency;
            arguments["tier"] = tier;
        }
    }

    /// <summary>
    /// Two operands for an unlock effect action. How they combine is left entirely to the formula
    /// text.
    /// </summary>
    public struct UnlockEffectActionFormulaArguments : IFormulaArgumentsProvider
    {
        public double operatorValue;
        public double value;

        public UnlockEffectActionFormulaArguments(double operatorValue, double value)
        {
            this.operatorValue = operatorValue;
            this.value = value;
        }

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["operatorValue"] = operatorValue;
            arguments["value"] = value;
        }
    }
}
