/*
 * Shows the bankruptcy panel when the active player's actor goes bankrupt and lets the player take
 * an emergency loan or give up. OnWorldBecameReady registers a BankruptEvent receiver that calls
 * Activate only for the active actor. Activate opens the fullscreen panel and reports to analytics
 * when that manager exists. The public properties format the configured loan for display. TakeLoan
 * adds the loan through the active actor's loans agent and closes the panel, while GiveUp only
 * sets the flag that gameOver reads.
 */
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    public class BankruptcyUI : MonoBehaviour, IWorldReadyListener
    {
        private bool _gaveUp;

        [GameDataObjectProperty(typeof(LoanInfo))]
        public LoanInfo loan;

        public int loanAmount
        {
            // Scales the amount by one millionth and rounds, so 12,400,000 shows as 12.
            get => Mathf.RoundToInt(this.loan.amount * 1e-06f);
        }

        public string loanApr
        {
            // Turns a fractional rate into a whole percent string, so 0.12 becomes "12".
            get => (this.loan.apr * 100f).ToString("N0");
        }

        public int loadDuration
        {
            // Integer division drops the remainder, so a duration of 30 yields 2.
            get => this.loan.duration / 12;
        }

        public bool canTakeLoan
        {
            get => this.agent.CanTakeNewLoan(LoanType.BANKRUPTCY);
        }

        public bool gameOver
        {
            // True once no bankruptcy loan can be taken or the player has chosen to give up.
            get => !this.canTakeLoan || this._gaveUp;
        }

        private ILoansAgent agent
        {
            get => Player.activeActor.loans;
        }

        public void Activate()
        {
            ManagerBehaviour<FullscreenPanelManager>.instance.OpenPanel("Bankruptcy");
            
            if (CachedManagerBehaviour<AnalyticsManager>.instance)
            {
                CachedManagerBehaviour<AnalyticsManager>.instance.PlayerBankrupt();
            }
        }

        public void ReturnToMainMenu()
        {
            CachedManagerBehaviour<MainMenu>.instance.ReturnToMainMenuImmediately();
        }

        public void TakeLoan()
        {
            // Guards against a button press when the agent refuses a new bankruptcy loan; nothing
            // is added and the panel stays open.
            if (!this.canTakeLoan)
            {
                return;
            }

            // The loan template is passed together with its own amount, rate and duration.
            this.agent.AddLoan(State.instance, this.loan, this.loan.amount, this.loan.apr, this.loan.duration);
            
            if (CachedManagerBehaviour<AnalyticsManager>.instance)
            {
                CachedManagerBehaviour<AnalyticsManager>.instance.BankruptcyLoanTakenOut();
            }

            ManagerBehaviour<FullscreenPanelManager>.instance.ClosePanel();
        }

        public void GiveUp()
        {
            this._gaveUp = true;
            
            if (CachedManagerBehaviour<AnalyticsManager>.instance)
            {
                CachedManagerBehaviour<AnalyticsManager>.instance.PlayerGivesUp();
            }
        }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            // The handler checks the event's actor, so bankruptcies of other actors never open
            // this panel.
            ManagerBehaviour<EventDispatcher>.instance.AddReceiver<BankruptEvent>(this, delegate (BankruptEvent e)
            {
                if (e.actor == Player.activeActor)
                {
                    Activate();
                }
            });
        }
    }
}
