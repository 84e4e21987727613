/*
 * One settlement's loan offer with an amount and duration the user can adjust. The maximum amount
 * and duration come from the settlement for the active player. APR is queried for the selected
 * duration, and the monthly payment uses Loan's shared formula. Both selections are clamped
 * between the configured minimum and the settlement's maximum whenever they change.
 */
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	public class SettlementLoanViewModel
	{
		public SettlementBase settlement { get; }
		public LoanInfo info { get; }
		public string settlementName => settlement.settlementName;
		public SVGAsset icon => info.icon;

		public float amount => settlement.GetLoanAmount(Player.activeActor);

		public string amountString => Currency.ToString(amount, CurrencyFormat.AUTO);

		public float selectedAmount { get; set; }
		
		public string selectedAmountString => Currency.ToString(selectedAmount, CurrencyFormat.AUTO);
		
		/// <summary>
		/// Recomputed on every read, so changing selectedDuration changes the APR and the monthly
		/// payment.
		/// </summary>
		public float apr => settlement.GetLoanApr(Player.activeActor, selectedDuration);
		public string aprString => (apr * 100).ToString("0.#");
		public int duration => settlement.GetLoanDuration(Player.activeActor);

		public int selectedDuration { get; set; }
		
		/// <summary>
		/// For example, 120000 at apr 0.1 over 12 months with modifier 1 gives 11000 per month.
		/// </summary>
		public float monthlyPayement => Loan.GetMonthlyPaymentAmount(settlement, Player.activeActor, selectedAmount, apr, selectedDuration);

		public string monthlyPayementString => Currency.ToString(monthlyPayement, CurrencyFormat.AUTO);
		public bool canIncrementAmount => selectedAmount < amount;
		public bool canDecrementAmount => selectedAmount > _minimumAmount;

		public bool canIncrementDuration => selectedDuration < duration;
		public bool canDecrementDuration => selectedDuration > _minimumDuration;

		private float _minimumAmount;
		private int _minimumDuration;

		public SettlementLoanViewModel(SettlementBase settlement, LoanInfo info, int selectedDuration, float minimumAmount, int minimumDuration)
		{
			this.settlement = settlement;
			this.info = info;
			_minimumAmount = minimumAmount;
			this.selectedDuration = selectedDuration;
			_minimumDuration = minimumDuration;

			// Starts at the maximum amount; neither this nor the passed-in duration is clamped at
			// construction.
			selectedAmount = amount;
		}

		public SettlementLoanViewModel(SettlementLoanViewModel loan) : this(loan.settlement, loan.info, loan.selectedDuration, loan._minimumAmount, loan._minimumDuration)
		{
		}
		
		/// <summary>
		/// Widens the int step to float and delegates to the clamped AddToAmount.
		/// </summary>
		public void ChangeAmount(int amount)
		{
			AddToAmount(amount);
		}

		public void ChangeDuration(int amount)
		{
			AddToDuration(amount);
		}
		
		private void AddToAmount(float amount)
		{
			// For example, selected 50000 with minimum 10000 and maximum 100000: adding 70000
			// gives 100000, and adding -45000 gives 10000.
			selectedAmount = Mathf.Clamp(selectedAmount + amount, _minimumAmount, this.amount);
		}

		public void AddToDuration(int amount)
		{
			// Clamped to the minimum and the settlement's maximum; the APR follows the new value
			// on its next read.
			selectedDuration = Mathf.Clamp(selectedDuration + amount, _minimumDuration, duration);
		}
	}
}
