/*
 * A UI wrapper around one Loan; every property tolerates a null loan with empty or zero values,
 * and repaying goes through the active player's loans agent.
 */
using System;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	public class LoanUIVIewModel
	{
		public Loan loan { get; set; }

		public string title
		{
			get
			{
				try
				{
					// The title is a format string with the lender's name as {0}; a malformed
					// format shows the raw title instead.
					return loan != null ? string.Format(loan.title, loan.grantingActor.actorName) : String.Empty;
				}
				catch (FormatException)
				{
					return loan.title;
				}
			}
		}
		public SVGAsset icon => loan?.icon;

		/// <summary>
		/// Shows the remaining principal that Repay would send, without interest.
		/// </summary>
		public string amount => Currency.ToString(loan?.amountToPay ?? 0, CurrencyFormat.AUTO);
		public int duration => loan?.remainingPayments ?? 0;
		
		public float apr => loan?.apr ?? 0;
		public string aprString => (apr * 100).ToString("N0");
		
		public bool canAffordRepaying => loan != null && Player.activeActor.loans.CanRepay(loan);

		public string monthlyPayment => Currency.ToString(loan?.GetMonthlyPaymentAmount(Player.activeActor) ?? 0, CurrencyFormat.AUTO);

		public void Repay()
		{
			Player.activeActor.loans.RepayLoan(loan);
		}
	}
}
