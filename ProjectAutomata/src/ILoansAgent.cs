/*
 * An actor's loans: a list with a maxLoans limit, and adding a loan from a granting actor with an
 * amount, interest, a duration and an optional world event. It has repay checks and a repay
 * action, checks on whether a new loan of a type or from a settlement can be taken, and a repaid
 * event.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public interface ILoansAgent : IActorComponent
	{
		int maxLoans { get; }

		List<Loan> loans { get; }

		event Action<Loan> loanRepaid;

		void AddLoan(IActor grantingActor, LoanInfo info, float amount, float interest, int duration, StaticWorldEventData e = null);

		bool CanRepay(Loan loan);

		void RepayLoan(Loan loan);

		bool CanTakeNewLoan(LoanType loanType);

		bool CanTakeLoanFromSettlement(SettlementBase settlement);
	}
}
