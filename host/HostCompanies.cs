// The parts of the companies' economy that no content model expresses, made by the host as the base game's assets and
// prefabs would hold them: the auctions (the contracts a town offers, the assets of a bankrupt company, a region's
// permit) with their bid controllers, reward generators and info panels (the permit's with its button that moves the
// camera to the region); the contract target of the town halls and
// the icon a town shows over an offered contract; the sounds of contracts and auctions (missing art: silence); the
// stat that counts loans taken; the budget screen's categories; and the tuning of the AI player prefab's agents (when
// it buys shares, how it lays out its zones, how it bids).
using ProjectAutomata;
using UnityEngine;

namespace Host {
  public static class HostCompanies {
    /// <summary>Makes the assets once the content folder is read and registered, and completes the content objects that need them.</summary>
    public static void Assets() {
      GameData data = GameData.instance;
      var fullPermit = data.GetAsset<PermitType>("FullPermit");

      // A town's contract goes to the company that offers to deliver for the lowest share of the market price,
      // down to the market price itself, which ends the auction at once.
      var contractBids = HostContent.Register(HostAssets.Create<ContractBidController>("ContractBids"));
      contractBids.bidType = BidController.BidType.DESCENDING;
      contractBids.bidAmount = 10;
      contractBids.useThreshold = true;
      contractBids.threshold = 100;
      var contractRewards = HostContent.Register(HostAssets.Create<ContractRewardGenerator>("ContractRewards"));
      Auction("ContractAuction", "Contract", contractBids, contractRewards, Info<ContractsAuctionInfoUI>("ContractsAuctionInfo"), 200, 10);

      // A bankrupt company's buildings and regions, and a free region's permit, go to the highest offer, a share of
      // what they cost.
      var assetBids = HostContent.Register(HostAssets.Create<AssetsBidController>("AssetsBids"));
      assetBids.bidType = BidController.BidType.ASCENDING;
      assetBids.bidAmount = 10;
      assetBids.billCategory = data.GetAsset<MoneyBillCategory>("BuildingBuyout");
      var bankruptcyRewards = HostContent.Register(HostAssets.Create<BankruptcyRewardGenerator>("BankruptcyRewards"));
      bankruptcyRewards.permitType = fullPermit;
      Auction("BankruptcyAuction", "Bankruptcy", assetBids, bankruptcyRewards, Info<AssetsAuctionInfoUI>("AssetsAuctionInfo"), 50, 15);
      var permitBids = HostContent.Register(HostAssets.Create<AssetsBidController>("PermitBids"));
      permitBids.bidType = BidController.BidType.ASCENDING;
      permitBids.bidAmount = 10;
      permitBids.billCategory = data.GetAsset<MoneyBillCategory>("PermitPurchase");
      var permitRewards = HostContent.Register(HostAssets.Create<AssetRewardGenerator>("PermitRewards"));
      permitRewards.permitType = fullPermit;
      // The permit auction's panel has the button that moves the camera to the region's town hall.
      PermitAuctionInfoUI permitInfo = Info<PermitAuctionInfoUI>("PermitAuctionInfo");
      HostPanels.AddButton(permitInfo.transform, "MoveCameraToSettlement", permitInfo.MoveCameraToSettlement);
      Auction("PermitAuction", "Region permit", permitBids, permitRewards, permitInfo, 100, 10);

      // The budget screen's totals: what a company earned and spent in a period, by bill category, a row for each
      // category on each side that the game charges it to a company (a contract's reward and its penalty or pay-off, a
      // loan taken and one repaid early, a region or shares sold to a competitor and bought, a grant of a world event,
      // the console's money), so that the rows add up to the company's bills.
      var income = HostContent.Register(HostAssets.Create<TotalBudgetCategoryInfo>("BudgetIncome"));
      income.categoryName = "Income";
      var expenses = HostContent.Register(HostAssets.Create<TotalBudgetCategoryInfo>("BudgetExpenses"));
      expenses.categoryName = "Expenses";
      expenses.orderIndex = 1;
      int order = 0;
      foreach (string bill in new[] { "ProductTrade", "Contracts", "StarterLoan", "Loans", "BuildingRefund", "PermitPurchase", "SharePurchases",
                 "MoneyTransfers", "Cheats" }) BudgetEntry(income, bill, false, order++);
      foreach (string bill in new[] { "BuildingConstruction", "InfrastructureConstruction", "Upkeep", "VehicleUpkeep", "LoanPayments", "PermitPurchase",
                 "SharePurchases", "Research", "TransportRoutes", "Contracts", "Loans", "BuildingBuyout", "ProductTrade" }) BudgetEntry(expenses, bill, true, order++);

      var loansTaken = HostContent.Register(HostAssets.Create<Stat>("LoansTaken"));
      loansTaken.statId = "LoansTaken";
      loansTaken.accumulate = true;

      // Contracts are delivered to the town hall, which holds what is delivered for them; the town shows the
      // product of an offered contract over it.
      var contractIcon = Prefab<SettlementActionIcon>("ContractIcon");
      SerializedData.Set(contractIcon, "_icon", contractIcon.gameObject.AddComponent<SVGImporter.SVGImage>());
      SerializedData.Set(contractIcon, "_tracker", contractIcon.gameObject.AddComponent<TrackGameObject>());
      var silence = HostContent.Register(HostAssets.Create<SimpleAudioEvent>("CompanySilence"));
      foreach (Settlement settlement in data.GetAssets<Settlement>()) {
        var contracts = settlement.GetComponent<SettlementContractManager>();
        contracts.iconPrefab = contractIcon;
        contracts.contractOfferedEvent = contracts.contractAcceptedEvent = contracts.contractRejectedEvent = silence;
        contracts.contractCompletedEvent = contracts.contractFailedEvent = silence;
        // An advancement's contracts are paid off at twice the market price (an advancement contract's own default); the
        // permit holder is told when the town has advanced (a world event outside the daily roll).
        var advancement = settlement.GetComponent<SettlementAdvancement>();
        advancement.payoutPriceMarkup = 2;
        advancement.completedWorldEvent = data.GetAsset<StaticWorldEventData>("TownAdvanced");
      }
      foreach (Building building in data.GetAssets<Building>()) {
        if (!building.GetComponent<TownCenter>()) continue;
        building.gameObject.AddComponent<ContractsTarget>();
        // Room for two truckloads: a truck reserves its load in the storage before it sets off.
        building.gameObject.AddComponent<ContractConsumeStorage>().slots = 20;
        if (!building.GetComponent<BuildingLogistics>()) building.gameObject.AddComponent<BuildingLogistics>();
      }

      // The AI players: they keep their bills, their assets are auctioned when they go bankrupt, they buy shares
      // every few months, lay out their zones on the map's scale and weigh each auction for a few days before they bid.
      foreach (AiPlayer ai in data.GetAssets<AiPlayer>()) {
        SerializedData.Set(ai.GetComponent<MoneyAgent>(), "_keepsHistoricalData", true);
        ai.GetComponent<BankruptcyAgent>().assetsAuction = data.GetAsset<AuctionDefinition>("BankruptcyAuction");
        var shares = ai.GetComponent<AiPlayerCompanySharesAgent>();
        shares.bundlePurchaseBillCategory = data.GetAsset<MoneyBillCategory>("SharePurchases");
        shares.purchaseInitialCooldownInMonths = new RangedInt(6, 12);
        shares.purchaseCooldownInMonths = new RangedInt(3, 6);
        // A bundle of another company priced up to twice one of its own (so its own always, when it buys them back).
        shares.bundlePriceThreshold = 2;
        RegionZonesEvaluationParameters zones = ai.GetComponent<AiPlayerZoneManager>().evaluationParameters;
        zones.radius = 4;
        zones.minDistanceBetweenCenters = 16;
      }
      foreach (AiPlayerPersonality personality in data.GetAssets<AiPlayerPersonality>()) {
        AiAuctionsEvaluator auctions = personality.auctions;
        auctions.hesitationDaysRange = new RangedFloat(1, 3);
        auctions.localPlayerBalanceRange = new RangedFloat(0.5f, 1);
        auctions.minContractsPercentage = 100;
      }
      // The warning that a competitor bought shares of the player's company comes from the shares agent, not from the
      // daily roll of world events.
      data.GetAsset<StaticWorldEventData>("ShareBundleAcquired").triggerMode = WorldEventTriggerMode.AUTO;
      data.FlushNameOnlyObjects();
    }

    private static void BudgetEntry(TotalBudgetCategoryInfo parent, string bill, bool isExpense, int order) {
      var entry = HostContent.Register(HostAssets.Create<TotalBudgetEntry>(parent.name + bill));
      entry.parent = parent;
      entry.category = GameData.instance.GetAsset<MoneyBillCategory>(bill);
      entry.entryName = entry.category.categoryName;
      entry.isExpense = isExpense;
      entry.orderIndex = order;
    }

    private static AuctionDefinition Auction(string name, string title, BidController bids, AuctionRewardGenerator rewards, AuctionInfoUI info,
      float startingBid, int days) {
      var auction = HostContent.Register(HostAssets.Create<AuctionDefinition>(name));
      auction.title = title;
      auction.bidController = bids;
      auction.rewardGenerator = rewards;
      auction.customAuctionInfo = info;
      auction.startingBid = startingBid;
      auction.duration = days;
      return auction;
    }

    /// <summary>The panel that an auction of a kind shows beside its bids.</summary>
    internal static T Info<T>(string name) where T : AuctionInfoUI => Prefab<T>(name);

    /// <summary>A prefab holding a T, kept with the content objects.</summary>
    private static T Prefab<T>(string name) where T : Component {
      var go = new GameObject(name, typeof(RectTransform));
      go.transform.SetParent(CachedManagerBehaviour<ModLoader>.instance.prefabsFolder, false);
      return HostContent.Register(go.AddComponent<T>());
    }
  }
}
