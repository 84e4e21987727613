/*
 * Goal of covering a shop's demand for a product from the player's own production. Daily need is
 * demand spread over the settlement's consumption interval and scaled by the personality
 * threshold. Urgency is need minus daily net production, and the goal counts as satisfied at zero
 * or below.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class AiShopDeliveryProductGoal : AiProductGoal
	{
		private LazyComponentRef<Shop> _shop;
		public Shop shop { get { return _shop.Get(destination); } }

		public AiShopDeliveryProductGoal()
		{
		}

		public AiShopDeliveryProductGoal(ProductDefinition product, Shop shop)
			: base(product, shop.logistics)
		{
		}

		public override bool IsSatisfied(AiPlayer player)
		{
			float urgency = GetUrgency(player);
			return urgency < 0f || Mathf.Approximately(urgency, 0f);
		}

		public override float GetDailyNeed(AiPlayer player)
		{
			int deliveryIntervalDays = destination.settlement.config.growth.consumeProductsInterval;
			// Demand 30, interval 10 and threshold 0.9 give 2.7 per day; with net production 2 the
			// urgency is 0.7, so the goal is unsatisfied.
			return (float)shop.GetDemand(product, player) / (float)deliveryIntervalDays * player.personality.demandFulfilledThreshold;
		}

		public override float GetUrgency(AiPlayer player)
		{
			float dailyNeed = GetDailyNeed(player);
			float dailyProduction = player.zones.GetDailyNetProduction(product);
			return dailyNeed - dailyProduction;
		}
	}
}
