using System.Linq;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Towns' delivery contracts: offered by the contract spawner, auctioned, delivered or failed.</summary>
  public class ContractTests
  {
    /// <summary>Runs the game until the spawner's offer of a town's contract is up for auction; returns the contract.</summary>
    internal static DeliveryContract UntilAContractIsAuctioned()
    {
      Assert.True(CompanyGame.Until(() => AuctionsManager.instance.currentAuction?.reward is ContractAuctionReward, 60));
      return (DeliveryContract)((ContractAuctionReward)AuctionsManager.instance.currentAuction.reward).contract;
    }

    /// <summary>The player bids on the auction shown in the auction panel and waits for the auction to end.</summary>
    internal static void WinTheAuction()
    {
      Auction auction = AuctionsManager.instance.currentAuction;
      TestPlayer.ClickButton(AuctionUIPanel.instance, "MakeBid");
      Assert.Same(Player.humanPlayer, auction.highestBid.bidder);
      TestPlayer.Speed(2);
      Assert.True(CompanyGame.Until(() => AuctionsManager.instance.currentAuction != auction, auction.duration + 2));
    }

    [Fact]
    public void ATownsContractIsAuctionedToThePlayerWhoDeliversItAndIsPaidTheBid()
    {
      CompanyGame.Start(1);
      try
      {
        HumanPlayer human = Player.humanPlayer;
        DeliveryContract contract = UntilAContractIsAuctioned();
        var town = (Settlement)contract.issuer;
        Assert.Same(contract, town.contracts.currentContract);
        Assert.Same(town.buildings.contractTarget, contract.target);
        // The auction panel shows the town's contract.
        Assert.Equal(town.settlementName, AuctionUIPanel.instance.currentAuction.auctioner);
        Assert.Equal(contract.ToString(), AuctionUIPanel.instance.customAuctionInfo.GetComponentInChildren<ContractsAuctionInfoUI>().descriptionString);
        Assert.False(contract.active);

        // The bid is the share of the market price the player asks; the lowest asking price wins.
        WinTheAuction();
        Assert.True(contract.active);
        Assert.Same(human, contract.acceptedActor);
        Assert.Contains(contract, human.contracts.activeContracts);
        ulong reward = (ulong)(GlobalMarket.instance.GetFinalPrice(contract.product) * 2 * contract.amount);
        Assert.Equal(reward, contract.reward.money);
        Assert.Equal(reward / 2, contract.penalty.money);
        // The town hall's contracts tab shows the town's contract.
        var tab = PlayedGame.OpenTab(town.region.regionalBuilding, "Contracts").GetComponent<SettlementContractsUIView>();
        Assert.Same(contract, tab.currentContractView.contract);
        Assert.Equal(contract.ToString(), tab.currentContractView.descriptionString);

        // The player's trucks unload the products at the town hall.
        double money = TestPlayer.Money(human);
        Assert.Equal(contract.amount, contract.target.storage.Put(contract.product, contract.amount, human));
        Assert.True(contract.fulfilled);
        PlayedGame.RunDays(1);

        Assert.Equal(money + reward, TestPlayer.Money(human), 0);
        Assert.Empty(human.contracts.activeContracts);
        Assert.False(town.contracts.hasContract);
        Assert.Contains(NotificationManager.instance.categories.SelectMany(c => c.notifications), n => n.specification.name == "ContractCompleted");
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AContractsRowOnTheHeadquartersContractsTabBringsTheHeadquartersPanelToTheFront()
    {
      CompanyGame.Start(1);
      try
      {
        DeliveryContract contract = UntilAContractIsAuctioned();
        WinTheAuction();
        Building hq = Player.humanPlayer.hq;
        GameObject tab = PlayedGame.OpenTab(hq, "Contracts");
        ContractUIView Row() => TestPlayer.Rows<ContractUIView>(tab.transform).SingleOrDefault(r => r.baseContract == contract);
        Assert.True(TestPlayer.Run(100, () => Row() != null));
        // The town hall's panel, opened after it, stands in front of it until the row's click.
        PlayedGame.OpenTab(contract.target.building, "Region");
        Transform panel = hq.GetComponent<OpenContextBasedUIOnClick>().alreadyExistingUI.transform;
        Assert.NotEqual(panel.parent.childCount - 1, panel.GetSiblingIndex());

        TestPlayer.ClickRow(tab.transform, Row());
        Assert.Equal(panel.parent.childCount - 1, panel.GetSiblingIndex());
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AContractNotDeliveredInTimeCostsThePenaltyAndOthersDeliveriesDoNotCount()
    {
      CompanyGame.Start(1);
      try
      {
        HumanPlayer human = Player.humanPlayer;
        DeliveryContract contract = UntilAContractIsAuctioned();
        WinTheAuction();

        // What another company unloads goes to the town hall's storage, not to the player's contract.
        AiPlayer ai = AiPlayerManager.instance.aiPlayers[0];
        contract.target.storage.Put(contract.product, contract.amount, ai);
        Assert.Equal(0, contract.delivered);
        contract.target.storage.Put(contract.product, contract.amount - 1, human);

        Assert.True(CompanyGame.Until(() => human.contracts.activeContracts.count == 0, contract.remainingDays + 2));
        Assert.True(contract.failed);
        // The player pays the town the penalty (the loan payments of those months aside).
        MoneyBill penalty = ((MoneyAgent)human.money).GetBills(GameDate.MIN_DATE, TimeManager.instance.today)
          .Single(b => b.category == MoneyManager.instance.contracts);
        Assert.Equal(contract.penalty.money, penalty.amount);
        Assert.Same(human.money, penalty.recipient);
        Assert.Same(contract.issuer.money, penalty.originator);
        Assert.Contains(NotificationManager.instance.categories.SelectMany(c => c.notifications), n => n.specification.name == "ContractExpired");
        Assert.False(((Settlement)contract.issuer).contracts.hasContract);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AContractAuctionNobodyBidsOnWithdrawsTheTownsOffer()
    {
      CompanyGame.Start(1);
      try
      {
        DeliveryContract contract = UntilAContractIsAuctioned();
        var town = (Settlement)contract.issuer;
        Auction auction = AuctionsManager.instance.currentAuction;
        Assert.True(CompanyGame.Until(() => AuctionsManager.instance.currentAuction != auction, auction.duration + 2));

        Assert.Empty(auction.bids);
        Assert.False(contract.active);
        Assert.True(contract.failed);
        Assert.False(town.contracts.hasContract);
        Assert.Empty(Player.humanPlayer.contracts.activeContracts);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AContractForOreIsDeliveredByTheMinesTrucksSentToTheTownHallFromItsDestinationsTabAndPaid()
    {
      CompanyGame.Start(1);
      try
      {
        HumanPlayer human = Player.humanPlayer;
        DeliveryContract contract = UntilAContractIsAuctioned();
        Assert.Equal("IronOre", contract.product.name);
        WinTheAuction();
        Building hall = contract.target.building;
        // The mine needs the permit of the town's region, as a won permit auction gives it.
        PermitManager.instance.GrantPermitToActor(hall.region, null, human);
        Building mine = PlayedGame.Place("IronMine", hall.tile);
        mine.storage.Put(contract.product, contract.amount);

        // The destinations tab lists the town hall among the places that take the mine's ore, for the contract.
        Assert.Same(contract.product, PlayedGame.SendTo(mine, hall).product);

        // The mine's trucks carry the ore to the town hall, and the town pays the reward once it is all there.
        Assert.True(TestPlayer.Until(() => contract.fulfilled || contract.failed));
        Assert.True(contract.fulfilled);
        PlayedGame.RunDays(1);
        Assert.Equal(0, mine.storage.Count(contract.product));
        Assert.Equal(contract.reward.money, ((MoneyAgent)human.money).GetIncome(GameDate.MIN_DATE, TimeManager.instance.today, MoneyManager.instance.contracts));
        Assert.Empty(human.contracts.activeContracts);
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
