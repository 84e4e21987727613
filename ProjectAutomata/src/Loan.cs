/*
 * An actor's loan, holding the principal, APR, number of monthly payments and the granting actor.
 * Each month, PayForMonth first uses up the grace months from LoanInfo.firstPaymentAfter. After
 * that it sends one installment to the granting actor and reports when every payment is made.
 * Repay settles the remaining principal share in one transfer. The granting actor and LoanInfo are
 * references, so they are stored as a GUID and prefab identifier when saving and resolved again
 * after loading.
 */
using System;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class Loan
	{
		[SavegameSerialized]
		private float _amount;
		[SavegameSerialized]
		private float _apr;
		[SavegameSerialized]
		private int _duration;
		[SavegameSerialized]
		private int _paymentsAmount;
		
		[SavegameSerialized(isGameDataEntity = true)]
		private StaticWorldEventData _eventData;

		[SavegameSerialized]
		private Guid _savegameGrantingActor;
		
		[SavegameSerialized]
		private SavegamePrefabIdentifier _savegameInfo;
		
		private LoanInfo _info;

		[SavegameSerialized]
		private int freeMonthsLeft;

		public Loan()
		{
		}

		public Loan(IActor grantingActor, LoanInfo info, float amount, float apr, int duration, StaticWorldEventData e)
		{
			this.grantingActor = grantingActor;
			_info = info;
			_amount = amount;
			_apr = apr;
			_duration = duration;
			_eventData = e;
			freeMonthsLeft = _info.firstPaymentAfter;
		}

		public IActor grantingActor { get; private set; }
		public LoanType type => _info.type;
		public string title => _info.title;
		public SVGAsset icon => _info.icon;
		public float amount => _amount;
		/// <summary>
		/// APR applies once over the whole loan, not per year: 1000 at 0.1 gives 1100.
		/// </summary>
		public float amountWithApr => amount * (1 + apr);
		public StaticWorldEventData eventData => _eventData;

		public float apr
		{
			get => _apr;
			set => _apr = value;
		}

		public int duration => _duration;
		public int remainingPayments => duration - _paymentsAmount;
		/// <summary>
		/// This is the remaining principal share with no interest: 900 over 36 payments with 12
		/// made gives 24/36*900 = 600.
		/// </summary>
		public float amountToPay => (float) remainingPayments / duration * amount;

		public bool PayForMonth(IMoneyAgent sender, MoneyBillCategory billCategory)
		{
			if (freeMonthsLeft > 0)
			{
				freeMonthsLeft--;
				return false;
			}

			ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(
				sender,
				grantingActor.Get<IMoneyAgent>(),
				GetMonthlyPaymentAmount(sender.actor),
				billCategory,
				Vector3.zero
			);

			// The count rises only after a real payment; a true result tells LoansAgent to drop
			// the loan.
			return ++_paymentsAmount >= duration;
		}

		public bool CanRepay(IMoneyAgent sender)
		{
			return sender.CanPayWithoutGoingNegative(amountToPay);
		}

		public void Repay(IMoneyAgent sender, MoneyBillCategory billCategory)
		{
			if (!CanRepay(sender))
				return;

			ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(
				sender,
				grantingActor.Get<IMoneyAgent>(),
				amountToPay,
				billCategory,
				Vector3.zero
			);
		}

		public float GetMonthlyPaymentAmount(IActor payingActor)
		{
			return GetMonthlyPaymentAmount(grantingActor, payingActor, amount, apr, duration);
		}

		/// <summary>
		/// Installment = multiplier * amount * (1 + apr) / duration, where only settlement lenders
		/// apply the payer's loan modifier. For example, 1200 at 0.2 over 12 months with multiplier
		/// 1 gives 120.
		/// </summary>
		public static float GetMonthlyPaymentAmount(IActor grantingActor, IActor payingActor, float amount, float apr, int duration)
		{
			float multiplier = 1;
			if (grantingActor is SettlementBase settlement)
				multiplier = payingActor.modifiers.GetLoanPaymentModifier(settlement);
			
			return multiplier * amount * (1 + apr) / duration;
		}

		/// <summary>
		/// Must run before saving so the GUID and prefab identifier reflect the live references.
		/// </summary>
		public void OnSavegameSerialize()
		{
			_savegameGrantingActor = GuidMapper.instance.GetGUIDForObject(grantingActor);
			_savegameInfo = SavegamePrefabIdentifier.Create(_info);
		}

		public void AfterSavegameLoad()
		{
			grantingActor = GuidMapper.instance.GetObjectByGuid<IActor>(_savegameGrantingActor);
			_info = (LoanInfo)_savegameInfo.GetPrefab();
		}
	}
}
