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

        PlayedGame.RunDays(75);

        // The shop sold the bread its demand asked for, at its price, paid to the player out of the State's purse.
        Assert.True(shop.GetSoldCount(bread, start, TimeManager.instance.today) > 0);
        Assert.Equal(shop.GetSoldCount(bread, start, TimeManager.instance.today), shop.GetSoldCount(Player.humanPlayer, bread, start, TimeManager.instance.today));
        Assert.True(shop.GetSalesFigures(Player.humanPlayer, bread, start, TimeManager.instance.today) > 0);
        // Eating it, the town grew, and it built houses for its people.
        Assert.True(town.population > people);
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
        Assert.InRange(demand, 1, 4);
        shop.storage.Put(bread, 10, Player.humanPlayer);
        double money = MoneyManager.instance.GetBalance(Player.humanPlayer.money);
        float price = shop.GetPrice(bread, Player.humanPlayer);

        PlayedGame.RunDays(interval - 2);
        Assert.Equal(10, shop.storage.Count(bread));

        // The shopping day: the town buys its demand, paying the player; the rest waits for the next one.
        PlayedGame.RunDays(2);
        Assert.Equal(10 - demand, shop.storage.Count(bread));
        Assert.Equal(demand * price, MoneyManager.instance.GetBalance(Player.humanPlayer.money) - money, 1);
        PlayedGame.RunDays(interval);
        Assert.Equal(10 - 2 * demand, shop.storage.Count(bread));
        Assert.Equal(2 * demand, shop.GetSoldCount(Player.humanPlayer, bread, GameDate.MIN_DATE, TimeManager.instance.today));
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
