using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Production: farms with their fields, mines on ore deposits, factories; upkeep, efficiency, requirements.</summary>
  public class ProductionTests
  {
    [Fact]
    public void FarmFieldsAndAMineOnOreProduceOnTheCalendarAndTheirOwnerPaysUpkeep()
    {
      PlayedGame.NewGame();
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        var ore = PlayedGame.Asset<ProductDefinition>("IronOre");
        Building farm = PlayedGame.Place("WheatFarm", SettlementManager.instance.settlements.First().region.center);
        PlayedGame.Place("WheatField", farm.tile, farm);
        PlayedGame.Place("WheatField", farm.tile, farm);
        Building mine = PlayedGame.Place("IronMine", PlayedGame.IronOreByARoad());
        Building shaft = PlayedGame.Place("IronOreHarvester", mine.tile, mine);
        int oreLeft = World.instance.resourceNodes.resourceNodes[shaft.tile].resourceAmount;
        GameDate start = TimeManager.instance.today;
        double money = MoneyManager.instance.GetBalance(Player.humanPlayer.money);
        var upkeeps = new[] { farm, mine }.Select(b => b.GetComponent<Upkeep>()).ToList();

        PlayedGame.RunDays(40);

        // Each field grows a 30-day crop of 4; the shaft mines a unit of its deposit per 10-day batch.
        Assert.Equal(2, farm.moduleOwner.moduleCount);
        Assert.Equal(8, farm.storage.Count(wheat));
        Assert.Equal(3, mine.storage.Count(ore));
        // Mining takes a batch's unit when it starts: a fourth batch is under way.
        Assert.Equal(oreLeft - 4, World.instance.resourceNodes.resourceNodes[shaft.tile].resourceAmount);
        // The month's upkeep (of the hubs and their modules) went to the towns, and the production overview counts
        // what was made.
        double paid = money - MoneyManager.instance.GetBalance(Player.humanPlayer.money);
        Assert.InRange(paid, upkeeps.Sum(u => u.GetMinUpkeep()), upkeeps.Sum(u => u.totalMonthlyUpkeep));
        ProductionStatsTracker.instance.SetStatsTimeRange(start, TimeManager.instance.today);
        Assert.Equal(8, ProductionStatsTracker.instance.GetProducedAmount(wheat));
        Assert.Equal(3, ProductionStatsTracker.instance.GetProducedAmount(ore));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AFactoryStartsOnlyWithAllItsIngredientsAndStopsWhileItsStorageHasNoRoomForTheResult()
    {
      PlayedGame.NewGame();
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        var flour = PlayedGame.Asset<ProductDefinition>("Flour");
        Building mill = PlayedGame.Place("Mill", SettlementManager.instance.settlements.First().region.center);
        IProductStorage storage = mill.storage;

        storage.Put(wheat, 1);
        PlayedGame.RunDays(12);
        Assert.Equal(0, storage.Count(flour));

        // With the second unit the 10-day batch of 2 wheat into 1 flour runs (once the mill's requirements are
        // checked again, every 1 to 2 seconds of real time: up to a few days at the fastest speed).
        storage.Put(wheat, 2);
        PlayedGame.RunDays(15);
        Assert.Equal(1, storage.Count(flour));

        // A full storage fails the mill's requirement: it may not work, and no batch starts.
        storage.Put(wheat, 1);
        storage.Put(flour, 19);
        PlayedGame.RunDays(12);
        Assert.False(mill.IsStateFlagSet(BuildingStateFlags.CanWork));
        Assert.Equal(2, storage.Count(wheat));

        storage.Pull(flour, 10);
        PlayedGame.RunDays(15);
        Assert.True(mill.IsStateFlagSet(BuildingStateFlags.CanWork));
        Assert.Equal(11, storage.Count(flour));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AHubWorksOnlyWithModulesAndAShaftStopsOnceItsDepositIsMinedOut()
    {
      PlayedGame.NewGame();
      try
      {
        var ore = PlayedGame.Asset<ProductDefinition>("IronOre");
        Building mine = PlayedGame.Place("IronMine", PlayedGame.IronOreByARoad());
        PlayedGame.RunDays(12);
        Assert.False(mine.IsStateFlagSet(BuildingStateFlags.CanWork));
        Assert.Equal(0, mine.storage.Count(ore));

        Building shaft = PlayedGame.Place("IronOreHarvester", mine.tile, mine);
        PlayedGame.RunDays(15);
        Assert.Equal(1, mine.storage.Count(ore));

        // The deposit's site is mined out (by the shafts around it): its nodes leave the map, the shaft has
        // nothing left to mine and the mine makes no more ore.
        ResourceNode deposit = World.instance.resourceNodes.resourceNodes[shaft.tile];
        deposit.MineResource(deposit.resourceAmount);
        Assert.Null(World.instance.resourceNodes.resourceNodes[shaft.tile]);
        Assert.False(World.instance.block.IsBlocked(shaft.tile, BlockReason.ResourceNode));
        PlayedGame.RunDays(12);
        int mined = mine.storage.Count(ore);
        PlayedGame.RunDays(20);
        Assert.Equal(mined, mine.storage.Count(ore));
        Assert.False(mine.IsStateFlagSet(BuildingStateFlags.IsWorking));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void APlacedFactorysRecipePickedInItsRecipeTabAfterTheStoredGoodsWarningIsTheOneItMakes()
    {
      PlayedGame.NewGame();
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        var flour = PlayedGame.Asset<ProductDefinition>("Flour");
        Building mill = PlayedGame.Place("Mill", SettlementManager.instance.settlements.First().region.center);
        mill.storage.Put(wheat, 4);
        GameObject tab = PlayedGame.OpenTab(mill, "Recipe");
        UIRecipeListBinding.RecipeListEntry Row(string recipe) =>
          TestPlayer.Rows<UIRecipeListBinding.RecipeListEntry>(tab.transform).SingleOrDefault(r => r.recipe.name == recipe);
        Assert.True(TestPlayer.Run(100, () => Row("FlourLargeBatch") != null));
        Assert.True(Row("Flour").isCurrentRecipe);

        // The mill stores goods: the pick waits for the popup's confirmation.
        TestPlayer.ClickRow(tab.transform, Row("FlourLargeBatch"));
        Assert.Equal("Flour", mill.recipeUser.currentRecipe.name);
        TestPlayer.ClickButton(tab.transform, "SetRecipeFromPopup");
        Assert.Equal("FlourLargeBatch", mill.recipeUser.currentRecipe.name);
        Assert.True(TestPlayer.Run(100, () => Row("FlourLargeBatch").isCurrentRecipe));

        // Its batch: four wheat ground into three flour in 30 days.
        PlayedGame.RunDays(32);
        Assert.Equal(0, mill.storage.Count(wheat));
        Assert.Equal(3, mill.storage.Count(flour));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ARecipePickedInAnEmptyFactorysRecipeTabIsSetAtOnceAndShownAsItsRecipe()
    {
      PlayedGame.NewGame();
      try
      {
        Building mill = PlayedGame.Place("Mill", SettlementManager.instance.settlements.First().region.center);
        GameObject tab = PlayedGame.OpenTab(mill, "Recipe");
        var recipes = tab.GetComponentInChildren<UIRecipeListBinding>();
        UIRecipeListBinding.RecipeListEntry Row(string recipe) =>
          TestPlayer.Rows<UIRecipeListBinding.RecipeListEntry>(tab.transform).SingleOrDefault(r => r.recipe.name == recipe);
        Assert.True(TestPlayer.Until(() => Row("FlourLargeBatch") != null));

        // Nothing is stored: the pick needs no confirmation, and the tab's recipe shows the one picked.
        TestPlayer.ClickRow(tab.transform, Row("FlourLargeBatch"));
        Assert.False(recipes.setRecipePopup.activeSelf);
        Assert.Equal("FlourLargeBatch", mill.recipeUser.currentRecipe.name);
        Assert.True(TestPlayer.Until(() => recipes.recipeViewHelper.recipe?.name == "FlourLargeBatch"));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ABuildingsEfficiencySetInItsPanelScalesItsProductionTimeAndUpkeep()
    {
      PlayedGame.NewGame();
      try
      {
        var wheat = PlayedGame.Asset<ProductDefinition>("Wheat");
        var flour = PlayedGame.Asset<ProductDefinition>("Flour");
        Building mill = PlayedGame.Place("Mill", SettlementManager.instance.settlements.First().region.center);
        var upkeep = mill.GetComponent<Upkeep>();
        float fullUpkeep = upkeep.totalMonthlyUpkeep;
        var efficiencyPanel = PlayedGame.OpenTab(mill, "Efficiency").GetComponent<BuildingEfficiencyViewModel>();
        Assert.Same(mill, efficiencyPanel.building);

        // Half efficiency: a 10-day batch takes 20 days, for 40% of the upkeep at full efficiency.
        TestPlayer.ClickRow(efficiencyPanel, efficiencyPanel.values[1]);
        Assert.True(efficiencyPanel.values[1].isSelected);
        Assert.Equal(20f, mill.recipeUser.GetFinalProductionTime(), 3);
        Assert.Equal(fullUpkeep / 0.8f * 0.4f, upkeep.totalMonthlyUpkeep, 1);
        mill.storage.Put(wheat, 2);
        PlayedGame.RunDays(15);
        Assert.Equal(0, mill.storage.Count(flour));
        PlayedGame.RunDays(10);
        Assert.Equal(1, mill.storage.Count(flour));
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
