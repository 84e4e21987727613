/*
 * The view model for the loans screen. It keeps three reusable LoanUIVIewModel slots bound to the
 * active player's loans. It also lists settlement loan offers, built once as one per settlement
 * and then filtered to settlements the player does not already borrow from. Choosing an offer
 * copies it into selectedLoan for a confirmation popup. Confirming passes the chosen amount, APR
 * and duration to the agent, closes the popup and toggles the offers panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class LoansPanelUIViewModel : MonoBehaviour
	{
		[SerializeField]
		[GameDataObjectProperty(typeof(LoanInfo))]
		private LoanInfo _settlementLoanTemplate;
		
		[SerializeField]
		private int _defaultDuration = 36;

		[SerializeField]
		private float _minimumAmount;
		
		[SerializeField]
		private int _minimumDuration;

		private readonly List<LoanUIVIewModel> _loans = new List<LoanUIVIewModel>();
		private readonly List<LoanUIVIewModel> _visibleLoans = new List<LoanUIVIewModel>();
		private readonly List<SettlementLoanViewModel> _settlementLoans = new List<SettlementLoanViewModel>();
		private readonly List<SettlementLoanViewModel> _availableSettlementLoans = new List<SettlementLoanViewModel>();
		
		private SettlementLoanViewModel _selectedLoan;

		private ILoansAgent agent => Player.activeActor.loans;
		/// <summary>
		/// Rebinds the slots to the agent's loans by index on every read, so only the first three
		/// loans can show. Empty slots are dropped and the rest are sorted by ascending APR.
		/// </summary>
		public List<LoanUIVIewModel> loans
		{
			get
			{
				for (int i = 0; i < _loans.Count; i++)
				{
					LoanUIVIewModel loanUIVIewModel = _loans[i];
					if (i < agent.loans.Count)
						loanUIVIewModel.loan = agent.loans[i];
					else
						loanUIVIewModel.loan = null;
				}

				_visibleLoans.Clear();
				foreach (LoanUIVIewModel loanUIVIewModel in _loans)
				{
					if(loanUIVIewModel.loan != null)
						_visibleLoans.Add(loanUIVIewModel);
				}
				
				_visibleLoans.Sort(LoanCompare);
				
				return _visibleLoans;
			}
		}
		
		private int LoanCompare(LoanUIVIewModel lhs, LoanUIVIewModel rhs)
		{
			return lhs.apr.CompareTo(rhs.apr);
		}
		
		private int LoanCompare(SettlementLoanViewModel lhs, SettlementLoanViewModel rhs)
		{
			return lhs.apr.CompareTo(rhs.apr);
		}

		public List<SettlementLoanViewModel> availableSettlementLoans
		{
			get
			{
				// Offers are built and sorted by APR only on first access, using each offer's
				// default duration; later reads just filter them.
				if (_settlementLoans == null || _settlementLoans.Count == 0)
				{
					foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
					{
						var viewModel = new SettlementLoanViewModel(settlement, _settlementLoanTemplate, _defaultDuration, _minimumAmount, _minimumDuration);
						_settlementLoans.Add(viewModel);
					}

					_settlementLoans.Sort(LoanCompare);
				}

				_availableSettlementLoans.Clear();
				foreach (var loan in _settlementLoans)
				{
					if (agent.CanTakeLoanFromSettlement(loan.settlement))
						_availableSettlementLoans.Add(loan);
				}

				return _availableSettlementLoans;
			}
		}

		public bool canTakeNewLoan => agent.CanTakeNewLoan(LoanType.SETTLEMENT);
		public bool settlementLoansPanelVisible { get; private set; }
		
		public bool confirmLoanPopupVisible { get; private set; }
		public SettlementLoanViewModel selectedLoan => _selectedLoan;

		public void ToggleSettlementLoansPanel()
		{
			settlementLoansPanelVisible = !settlementLoansPanelVisible;
		}
		
		public void BeginTakeLoan(SettlementLoanViewModel loan)
		{
			// A copy, so popup adjustments leave the listed offer unchanged. The copy keeps
			// selectedDuration but resets selectedAmount to the settlement's maximum.
			_selectedLoan = new SettlementLoanViewModel(loan);
			confirmLoanPopupVisible = true;
		}

		public void CancelTakeLoan()
		{
			_selectedLoan = null;
			confirmLoanPopupVisible = false;
		}
		
		public void ConfirmTakeLoan()
		{
			agent.AddLoan(_selectedLoan.settlement, _selectedLoan.info, _selectedLoan.selectedAmount, _selectedLoan.apr, _selectedLoan.selectedDuration);
			CancelTakeLoan();
			// This flips visibility, which closes the panel when it was open.
			ToggleSettlementLoansPanel();
		}
		
		private void Awake()
		{
			// Exactly three slots; any loans beyond the third are not displayed.
			_loans.Add(new LoanUIVIewModel());
			_loans.Add(new LoanUIVIewModel());
			_loans.Add(new LoanUIVIewModel());
		}
	}
}
