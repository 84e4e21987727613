/*
 * An actor component holding the actor's loans, at most maxLoans of them. AddLoan records a loan
 * and, if the template says so, moves the principal from the lender to this actor. At each month
 * start every loan pays, and finished loans are removed. RepayLoan settles the remaining principal
 * early and raises loanRepaid. A fresh world issues a starter loan from the State, while a
 * savegame load restores each loan's references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class LoansAgent : ActorComponent, ILoansAgent
	{
		[SerializeField]
		private int _maxLoans = 3;
		
		[SavegameSerialized]
		private List<Loan> _loans = new List<Loan>();

		[GameDataObjectProperty(typeof(LoanInfo))]
		public LoanInfo starterLoan;
		
		public int maxLoans => _maxLoans;
		public List<Loan> loans => _loans;

		[GameDataObjectProperty(typeof(MoneyBillCategory))]
		public MoneyBillCategory starterLoanBillCategory;
		
		[GameDataObjectProperty(typeof(MoneyBillCategory))]
		[FormerlySerializedAs("_loansTakenRepayedBillCategory")]
		public MoneyBillCategory loansTakenRepayedBillCategory;
		
		[GameDataObjectProperty(typeof(MoneyBillCategory))]
		[FormerlySerializedAs("_loanPaymentsBillCategory")]
		public MoneyBillCategory loanPaymentsBillCategory;

		public Stat loanStat;
		
		public event Action<Loan> loanRepaid;
		
		public void AddLoan(IActor grantingActor, LoanInfo info, float amount, float interest, int duration, StaticWorldEventData e = null)
		{
			if (!CanTakeNewLoan(info.type))
			{
				Debug.LogError("Can't take new loan.");
				return;
			}

			_loans.Add(new Loan(grantingActor, info, amount, interest, duration, e));
			
			if (info.actorReceivesMoney)
			{
				// The starter bill category is used only when it is configured and the template is
				// the starter loan.
				MoneyBillCategory billCategory = starterLoanBillCategory != null && info == starterLoan
					? starterLoanBillCategory
					: loansTakenRepayedBillCategory;
				
				ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(
					grantingActor.Get<IMoneyAgent>(),
					actor.Get<IMoneyAgent>(),
					amount,
					billCategory,
					Vector3.zero
				);
			}

			// Only non-starter loans taken by the active player are recorded in the stat and
			// analytics.
			if (info.type != LoanType.STARTER && actor == Player.activeActor)
			{
				loanStat.SetValue(amount, true, true);
				CachedManagerBehaviour<AnalyticsManager>.instance?.LoanTakenOut(amount);
			}
		}

		public bool CanRepay(Loan loan)
		{
			return loan.CanRepay(actor.Get<IMoneyAgent>());
		}

		public void RepayLoan(Loan loan)
		{
			if (!_loans.Contains(loan))
			{
				Debug.LogError("Attempting to repay unknown loan.");
				return;
			}

			if (!CanRepay(loan))
			{
				Debug.LogError("Cannot afford repaying loan.");
				return;
			}
			
			loan.Repay(actor.Get<IMoneyAgent>(), loansTakenRepayedBillCategory);
			// Raised before removal, so handlers still find the loan in the list.
			loanRepaid?.Invoke(loan);
			_loans.Remove(loan);
		}

		/// <summary>
		/// A missing ScenarioManager, parameters or loans setting yields null, which passes the !=
		/// false test, so only an explicit false blocks non-starter loans.
		/// </summary>
		public bool CanTakeNewLoan(LoanType loanType)
		{
			return 
				loans.Count < maxLoans &&
				!ManagerBehaviour<GameParametersManager>.instance.difficulty.infiniteMoney &&
				(
					loanType == LoanType.STARTER ||
					ManagerBehaviour<ScenarioManager>.instance?.scenarioParameters?.loans != false //this is present as a safety feature in case a scenario hasn't been re-configured for this feature yet
				);
		}

		/// <summary>
		/// Allows at most one open loan per settlement.
		/// </summary>
		public bool CanTakeLoanFromSettlement(SettlementBase settlement)
		{
			foreach (Loan loan in loans)
			{
				if (loan.grantingActor == settlement)
					return false;
			}

			return true;
		}

		public override void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			base.OnWorldBecameReady(isLoadedFromSavegame);
			
			// Subscribes on both new and loaded worlds, so monthly payments always run.
			ManagerBehaviour<TimeManager>.instance.onMonthStart += OnMonthStart;

			if (isLoadedFromSavegame)
			{
				foreach (Loan loan in loans)
				{
					loan.AfterSavegameLoad();
				}
			}
			else
			{
				float starterLoanAmount = ManagerBehaviour<GameParametersManager>.instance.difficulty.loan;
				if (starterLoanAmount <= 0 || !CanTakeNewLoan(LoanType.STARTER))
					return;
				
				// The difficulty value is in millions: 2 becomes 2,000,000.
				AddLoan(State.instance, starterLoan, starterLoanAmount * 1000000, starterLoan.apr, starterLoan.duration);
			}
		}

		private void OnMonthStart(GameDate gd)
		{
			PayForMonth();
		}

		private void PayForMonth()
		{
			// The index advances only when nothing was removed, so the loan that slides into slot
			// i is not skipped.
			for (int i = 0; i < loans.Count;)
			{
				if (loans[i].PayForMonth(actor.Get<IMoneyAgent>(), loanPaymentsBillCategory))
					loans.RemoveAt(i);
				else
					i++;
			}
		}
	}
}
