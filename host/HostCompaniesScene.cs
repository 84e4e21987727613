// The companies' part of the scene "game": the contract spawner that offers towns' contracts for auction, the human
// company's bankruptcy auction and loans stat, the auction of region permits, and the HUD panels through which the
// player bids in auctions and takes loans from towns; the bankruptcy screen.
using ProjectAutomata;
using UnityEngine;

namespace Host {
  public static partial class HostScenes {
    /// <summary>
    /// The screens that cover the game (FullscreenPanelManager's entries): the bankruptcy screen, where a company
    /// whose balance ended a month below zero takes the bankruptcy loan or gives up.
    /// </summary>
    private static FullscreenPanelManager.FullscreenPanelConfigEntry[] FullscreenPanels(Transform hud) {
      BankruptcyUI bankruptcy = Add<BankruptcyUI>(Child("Bankruptcy", hud, true));
      bankruptcy.loan = Asset<LoanInfo>("BankruptcyLoan");
      var bankruptcyPanel = new GameObject("Panel", typeof(RectTransform));
      bankruptcyPanel.transform.SetParent(bankruptcy.transform);
      bankruptcyPanel.SetActive(false);
      return new[] {
        new FullscreenPanelManager.FullscreenPanelConfigEntry {
          id = "Bankruptcy", panel = (RectTransform)bankruptcyPanel.transform, canCloseWithEscape = false, pauseGame = true,
          openAudioClip = new ThemedAudioEvent(null), closeAudioClip = new ThemedAudioEvent(null)
        }
      };
    }

    private static void Companies(GameObject human, Transform hud) {
      // The company keeps its bills, which the money overview and the budget screen add up.
      SerializedData.Set(human.GetComponent<MoneyAgent>(), "_keepsHistoricalData", true);
      human.GetComponent<LoansAgent>().loanStat = Asset<Stat>("LoansTaken");
      Object.FindObjectOfType<PermitManager>().permitAuction = Asset<AuctionDefinition>("PermitAuction");

      ContractSpawner contracts = Add<ContractSpawner>("ContractSpawner");
      SerializedData.Set(contracts, "_spawnChanceFormula", Asset<Formula>("ContractSpawnChance"));
      SerializedData.Set(contracts, "_spawnCooldown", 30);
      contracts.auctionDefinition = Asset<AuctionDefinition>("ContractAuction");

      AuctionUIPanel auctions = Add<AuctionUIPanel>(Child("Auction", hud, true));
      auctions.panel = Child("Panel", auctions.transform, false);
      auctions.customAuctionInfo = Child("Info", auctions.panel.transform, true).transform;
      auctions.playerBidAudioEvent = auctions.aiBidAudioEvent = auctions.auctionStartAudioEvent = Asset<AudioEvent>("CompanySilence");
      auctions.auctionEndAiWinAudioEvent = auctions.auctionEndPlayerWinAudioEvent = Asset<AudioEvent>("CompanySilence");
      auctions.winAlertNotification = Asset<NotificationSpecification>("AuctionWon");
      auctions.loseAlertNotification = Asset<NotificationSpecification>("AuctionLost");
      var contractsAgent = human.GetComponent<HumanPlayerContractsAgent>();
      contractsAgent.contractCompletedSpec = Asset<NotificationSpecification>("ContractCompleted");
      contractsAgent.contractExpiredSpec = Asset<NotificationSpecification>("ContractExpired");

      LoansPanelUIViewModel loans = Add<LoansPanelUIViewModel>(Child("Loans", hud, true));
      SerializedData.Set(loans, "_settlementLoanTemplate", Asset<LoanInfo>("SettlementLoan"));
      SerializedData.Set(loans, "_defaultDuration", 24);
      SerializedData.Set(loans, "_minimumAmount", 10000f);
      SerializedData.Set(loans, "_minimumDuration", 6);
    }
  }
}
