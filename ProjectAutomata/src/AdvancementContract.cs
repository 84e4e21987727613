/*
 * Settlement contract that can end in one of three ways: goods are delivered, the contract is
 * deprecated, or the actor pays money instead of goods. PayOut charges payoutMarkup times amount
 * times the current market price of the product. After paying, it asks the settlement's
 * advancement to re-check its contracts.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class AdvancementContract : Contract
	{
		[SavegameSerialized]
		private bool deprecated;

		[SavegameSerialized]
		private bool payedOut;

		[SavegameSerialized]
		private float payoutMarkup = 2f;

		/// <summary>
		/// Any of the three flags ends the contract, so after PayOut or Deprecate it counts as
		/// completed even with nothing delivered.
		/// </summary>
		public override bool completed => base.completed || deprecated || payedOut;

		public SettlementBase settlement => issuer as SettlementBase;

		/// <summary>
		/// Recomputed from the current market price on every read; e.g. markup 2, amount 10 and
		/// price 5 give 100.
		/// </summary>
		public float payOutSum => payoutMarkup * (float)amount * ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo(product).price;

		public AdvancementContract()
			: base(null, 0, null, null)
		{
		}

		public AdvancementContract(Settlement town, int amount, ContractsTarget target, ProductDefinition product, float payoutMarkup)
			: base(town, amount, target, product)
		{
			this.payoutMarkup = payoutMarkup;
		}

		public override void Apply()
		{
			settlement.advancement.UpdateContracts();
		}

		public void PayOut(IActor actor)
		{
			// If the actor cannot afford the sum, nothing happens: no money moves and the contract
			// stays open.
			if (actor.Get<IMoneyAgent>().CanPayWithoutGoingNegative(payOutSum))
			{
				ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(actor.Get<IMoneyAgent>(), settlement.Get<IMoneyAgent>(), payOutSum, ManagerBehaviour<MoneyManager>.instance.contracts);
				payedOut = true;
				settlement.advancement.UpdateContracts();
			}
		}

		public bool CanPayOut(IActor actor)
		{
			// Paying out is possible only while the settlement's advancement cannot accept;
			// otherwise this returns false without looking at money.
			if (!settlement.advancement.canAccept)
			{
				return actor.Get<IMoneyAgent>().CanPayWithoutGoingNegative(payOutSum);
			}
			return false;
		}

		public void Deprecate()
		{
			deprecated = true;
		}

		/// <summary>The contract's description in its views: the amount and the product, as a view shows the amount.</summary>
		public override string ToString()
		{
			return $"{amount} {product.productName}";
		}
	}
}
