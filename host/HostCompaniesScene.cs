// The companies' part of the scene "game": the contract spawner that offers towns' contracts for auction, the human
// company's bankruptcy auction and loans stat, the auction of region permits, and the HUD panels through which the
// player bids in auctions (the auction's panel with its bid button, its bidders and the auctioneer's button, and the
// button that reopens it) and takes loans from towns (the company's loans, each repaid with its button; the towns'
// loans, opened with their button, a click on one opens the popup that takes it with the amount and duration picked
// with its buttons); the window of a competitor's offer for a region, with its accept, reject and close buttons, and the
// button that reopens it; the bankruptcy screen with its buttons: take the bankruptcy loan, give up, back to the menu.
using ProjectAutomata;
using UI.DataBindings;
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
      // Its buttons: the loan and giving up while the game is not over, and the menu once it is.
      UnityEngine.UI.Button takeLoan = HostPanels.AddButton(bankruptcyPanel.transform, "TakeLoan", bankruptcy.TakeLoan);
      UnityEngine.UI.Button giveUp = HostPanels.AddButton(bankruptcyPanel.transform, "GiveUp", bankruptcy.GiveUp);
      UnityEngine.UI.Button toMenu = HostPanels.AddButton(bankruptcyPanel.transform, "ReturnToMainMenu", bankruptcy.ReturnToMainMenu);
      var screen = Add<DataBindingStaticRoot>(bankruptcyPanel);
      screen.boundObject = bankruptcy;
      foreach (UnityEngine.UI.Button playing in new[] { takeLoan, giveUp })
        HostPanels.Shown<BankruptcyUI>(screen, "gameOver", playing.gameObject).switchEnableDisable = true;
      HostPanels.Shown<BankruptcyUI>(screen, "gameOver", toMenu.gameObject);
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
      Auctions(auctions);
      var contractsAgent = human.GetComponent<HumanPlayerContractsAgent>();
      contractsAgent.contractCompletedSpec = Asset<NotificationSpecification>("ContractCompleted");
      contractsAgent.contractExpiredSpec = Asset<NotificationSpecification>("ContractExpired");

      LoansPanelUIViewModel loans = Add<LoansPanelUIViewModel>(Child("Loans", hud, true));
      SerializedData.Set(loans, "_settlementLoanTemplate", Asset<LoanInfo>("SettlementLoan"));
      SerializedData.Set(loans, "_defaultDuration", 24);
      SerializedData.Set(loans, "_minimumAmount", 10000f);
      SerializedData.Set(loans, "_minimumDuration", 6);
      Loans(loans);
      // The loans panel and the offer's button show with the money panel: once the headquarters stands (the player's
      // company is known), and not in the scenario editor (where the State, which has no loans, may be the active company).
      DataBinding main = Object.FindObjectOfType<MainUI>().GetComponent<DataBindingGameObjectComponentRoot>();
      foreach (GameObject shown in new[] { loans.gameObject, hud.Find("PermitPurchaseOfferButton").gameObject }) HostPanels.Shown<MainUI>(main, "isMonetPanelVisible", shown);
    }

    /// <summary>
    /// The buttons of the window that shows a competitor's offer for one of the player's regions: accept (the region is
    /// sold), reject, close; and the HUD's button that opens it again while the offer stands (shown with the money panel).
    /// </summary>
    private static void PurchaseOffer(PermitPurchaseOfferWindowViewModel window, Transform hud) {
      HostPanels.AddButton(window.transform, "AcceptOffer", window.AcceptOffer);
      HostPanels.AddButton(window.transform, "RejectOffer", window.RejectOffer);
      HostPanels.AddButton(window.transform, "Close", window.Close);
      GameObject reopen = Child("PermitPurchaseOfferButton", hud, false);
      var offer = Add<DataBindingStaticRoot>(reopen);
      offer.boundObject = window;
      HostPanels.Shown<PermitPurchaseOfferWindowViewModel>(offer, "hasOfferAndIsClosed", HostPanels.AddButton(reopen.transform, "Open", window.Open).gameObject);
    }

    /// <summary>
    /// The auction's panel: its bid button, a row for each competitor with its bid, and the button that moves the camera
    /// to the auctioning town; beside it, the button that reopens the panel while an auction runs.
    /// </summary>
    private static void Auctions(AuctionUIPanel auctions) {
      HostPanels.AddButton(auctions.panel.transform, "MakeBid", auctions.MakeBid);
      DataBinding panel = HostPanels.Bind<AuctionUIPanel>(auctions.gameObject);
      DataBinding auction = HostPanels.Node(panel, "currentAuction");
      HostPanels.List(auctions.panel.transform, "Bidders", auction, "bidders");
      HostPanels.ClickChild(auctions.panel.transform, "MoveToAuctioneer", auction, "MoveToAuctioneer");
      HostPanels.Shown<AuctionUIPanel>(panel, "isHiddenAndHasAuction", HostPanels.AddButton(auctions.transform, "Open", auctions.Open).gameObject);
      HostPanels.FixedIntervals(auctions.gameObject);
    }

    /// <summary>
    /// The loans panel, shown with the money panel (once the headquarters stands, and not in the scenario editor): a row
    /// for each of the company's loans, with its repay button while the company can afford it; the button that opens the
    /// towns' loans, a row each while the company may take another loan, whose click opens the popup that confirms the
    /// loan, with the buttons that step its amount and its duration, and its confirm and cancel buttons.
    /// </summary>
    private static void Loans(LoansPanelUIViewModel loans) {
      DataBinding panel = HostPanels.Bind<LoansPanelUIViewModel>(loans.gameObject);
      GameObject loan = HostPanels.List(loans.transform, "Loans", panel, "loans");
      var loanBinding = loan.GetComponent<DataBindingListElement>();
      GameObject repay = HostPanels.ClickChild(loan.transform, "Repay", loanBinding, "Repay");
      HostPanels.Shown<LoanUIVIewModel>(loanBinding, "canAffordRepaying", repay);
      HostPanels.AddButton(loans.transform, "ToggleSettlementLoansPanel", loans.ToggleSettlementLoansPanel);
      GameObject towns = Child("SettlementLoans", loans.transform, false);
      HostPanels.Shown<LoansPanelUIViewModel>(panel, "settlementLoansPanelVisible", towns);
      GameObject town = HostPanels.List(towns.transform, "Towns", panel, "availableSettlementLoans");
      HostPanels.Click(town, panel, "BeginTakeLoan", town.GetComponent<DataBindingListElement>());
      // Its rows while the company may take another loan, read while the towns' panel shows (the company is known then).
      DataBinding limit = HostPanels.Bind<LoansPanelUIViewModel>(towns);
      towns.GetComponent<DataBindingGameObjectRoot>().context = loans.gameObject;
      HostPanels.Shown<LoansPanelUIViewModel>(limit, "canTakeNewLoan", town.transform.parent.gameObject);
      GameObject confirm = Child("ConfirmLoan", loans.transform, false);
      HostPanels.Shown<LoansPanelUIViewModel>(panel, "confirmLoanPopupVisible", confirm);
      DataBinding selected = HostPanels.Node(panel, "selectedLoan");
      // The steppers: 10,000 more or less, six months longer or shorter, within the town's offer and the minimums.
      foreach ((string button, string method, int step) in new[] {
                 ("MoreAmount", "ChangeAmount", 10000), ("LessAmount", "ChangeAmount", -10000), ("LongerDuration", "ChangeDuration", 6), ("ShorterDuration", "ChangeDuration", -6) }) {
        GameObject stepper = HostIndustry.Child<RectTransform>(button, confirm.transform).gameObject;
        var value = Add<UI.DataBindings.Variables.DataBindingIntVariable>(stepper);
        value.value = step;
        HostPanels.Click(stepper, selected, method, value, "value");
      }
      HostPanels.AddButton(confirm.transform, "ConfirmTakeLoan", loans.ConfirmTakeLoan);
      HostPanels.AddButton(confirm.transform, "CancelTakeLoan", loans.CancelTakeLoan);
      HostPanels.FixedIntervals(loans.gameObject);
    }
  }
}
