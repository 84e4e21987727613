using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Settlements: their shops selling the players' goods to the townspeople, and the towns growing on them.</summary>
  public class SettlementTests
  {
    [Fact]
    public void BreadSentFromTheBakeryToTheTownsShopSellsToItsPeopleWhoPayForItAndTheTownGrows()
    {
      PlayedGame.NewGame();
      try
      {
        var bread = PlayedGame.Asset<ProductDefinition>("Bread");
        // Every town placed a grocery store selling bread when it was built.
        Assert.All(SettlementManager.instance.settlements, s => Assert.Contains(bread, s.buildings.shops.Single().sold));
        SettlementBase town = SettlementManager.instance.settlements.First();
        Shop shop = town.buildings.shops.Single();
        Building bakery = PlayedGame.Place("Bakery", shop.building.tile);
        bakery.storage.Put(PlayedGame.Asset<ProductDefinition>("Flour"), 20);
        PlayedGame.SendTo(bakery, shop.building);
        int people = town.population;
        GameDate start = TimeManager.instance.today;

        // The shop sells the bread its demand asks for, at its price, paid to the player out of the State's purse; eating
        // it, the town grows.
        Assert.True(PlayedGame.RunUntil(() => shop.GetSoldCount(bread, start, TimeManager.instance.today) > 0 && town.population > people));
        Assert.Equal(shop.GetSoldCount(bread, start, TimeManager.instance.today), shop.GetSoldCount(Player.humanPlayer, bread, start, TimeManager.instance.today));
        Assert.True(shop.GetSalesFigures(Player.humanPlayer, bread, start, TimeManager.instance.today) > 0);
        // It built houses for its people.
        Assert.True(town.population <= town.growth.GetPopulationCapacity());
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AShopSellsAtMostItsDemandAndOnlyOnTheTownsShoppingDays()
    {
      PlayedGame.NewGame();
      try
      {
        var bread = PlayedGame.Asset<ProductDefinition>("Bread");
        SettlementBase town = SettlementManager.instance.settlements.First();
        Shop shop = town.buildings.shops.Single();
        int demand = shop.GetDemand(bread, Player.humanPlayer);
        int interval = town.config.growth.consumeProductsInterval;
        Assert.True(demand > 0);
        // Enough bread for two shopping days, and two more.
        int stock = 2 * demand + 2;
        shop.storage.Put(bread, stock, Player.humanPlayer);
        PlayedGame.RunDays(interval - 2);
        Assert.Equal(stock, shop.storage.Count(bread));
        double money = MoneyManager.instance.GetBalance(Player.humanPlayer.money);
        float price = shop.GetPrice(bread, Player.humanPlayer);
        // At Normal prices the shop sells at the market's price with its modifier (the difficulty adds nothing), times
        // the player's own price modifier (world events).
        ProductPricingInfo market = GlobalMarket.instance.GetPricingInfo(bread);
        float events = Player.humanPlayer.modifiers.GetProductPriceModifier(bread, shop.building.region);
        Assert.Equal(market.price * (1 + market.modifier) * events, price, 2);

        // The shopping day: the town buys its demand, paying the player; the rest waits for the next one.
        PlayedGame.RunDays(2);
        Assert.Equal(stock - demand, shop.storage.Count(bread));
        Assert.Equal(demand * price, MoneyManager.instance.GetBalance(Player.humanPlayer.money) - money, 1);
        PlayedGame.RunDays(interval);
        Assert.Equal(stock - 2 * demand, shop.storage.Count(bread));
        Assert.Equal(2 * demand, shop.GetSoldCount(Player.humanPlayer, bread, GameDate.MIN_DATE, TimeManager.instance.today));
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void ATownAdvancesToItsNextTierOnceItsBreadIsDeliveredAndItBuildsTheShopThePlayerPicked()
    {
      PlayedGame.NewGame();
      try
      {
        var bread = PlayedGame.Asset<ProductDefinition>("Bread");
        var town = (Settlement)SettlementManager.instance.settlements.First(s => s.advancement.canAdvance);
        TestPlayer.PlaceHq(town.region);
        SettlementTier next = town.tier.nextTier;
        // The town at its limit starts its advancement (here from the developer console), which the holder of its
        // region's permit accepts: bread to deliver to the town hall, or to pay off at twice the market price.
        Assert.True(DevConsole.Console.ExecuteCommand("advance_town " + town.settlementName));
        Assert.True(town.advancement.isAdvancing);
        AdvancementContract contract = town.advancement.contracts.Single();
        Assert.Same(bread, contract.product);
        Assert.Same(Player.humanPlayer, contract.acceptedActor);
        Assert.Equal(2 * contract.amount * GlobalMarket.instance.GetPricingInfo(bread).price, contract.payOutSum, 0);
        // The player picks the town's new shop among those of the next tier that it has not (as the advancement view's
        // button does), and trucks the bread from a bakery.
        Shop shop = town.advancement.possibleShops.Single();
        Assert.DoesNotContain(town.buildings.shops, s => s.building.prefab == shop.building);
        GameObject tab = PlayedGame.OpenTab(town.region.regionalBuilding, "Advancement");
        Engine.Step();
        TestPlayer.ClickRow(tab.transform, TestPlayer.Rows<SettlementAdvancementUIView.ShopToSpawn>(tab.transform).Single());
        Assert.Same(shop, town.advancement.selectedShop);
        Building hall = town.buildings.contractTarget.building;
        Building bakery = PlayedGame.Place("Bakery", hall.tile);
        bakery.storage.Put(bread, contract.amount);
        PlayedGame.SendTo(bakery, hall);

        Assert.True(PlayedGame.RunUntil(() => !town.advancement.isAdvancing));
        Assert.Equal(contract.amount, contract.delivered);
        Assert.Same(next, town.tier);
        Assert.True(town.buildingQueue.HasRequestForBuilding(shop.building) || town.buildings.shops.Any(s => s.building.prefab == shop.building));
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
