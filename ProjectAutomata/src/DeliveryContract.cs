/*
 * Timed delivery contract: the amount must be delivered by an end date that is fixed at
 * construction as today plus the duration. It is fulfilled if the amount is reached by that date
 * and failed if the date passes short of it, and either state makes it completed. Apply then moves
 * money between the issuer and the accepting actor: the reward on fulfilment, the penalty on
 * failure. ClearContract also frees the issuing settlement's contract slot.
 */
using System.Xml.Serialization;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class DeliveryContract : Contract
	{
		[SavegameSerialized]
		private int _duration;

		[SavegameSerialized]
		public ContractResult _reward;

		[SavegameSerialized]
		public ContractResult _penalty;

		[SavegameSerialized]
		private float _priceChange;

		[SavegameSerialized]
		private float _price;

		[SavegameSerialized]
		private string contractName;

		[SavegameSerialized]
		private GameDate endDate;

		public int duration
		{
			get
			{
				return _duration;
			}
			set
			{
				_duration = value;
			}
		}

		public ContractResult reward
		{
			get
			{
				return _reward;
			}
			set
			{
				_reward = value;
			}
		}

		public ContractResult penalty
		{
			get
			{
				return _penalty;
			}
			set
			{
				_penalty = value;
			}
		}

		public float priceChange
		{
			get
			{
				return _priceChange;
			}
			set
			{
				_priceChange = value;
			}
		}

		public float price
		{
			get
			{
				return _price;
			}
			set
			{
				_price = value;
			}
		}

		public int remainingDays => ((endDate >= ManagerBehaviour<TimeManager>.instance.today) ? 1 : (-1)) * (endDate - ManagerBehaviour<TimeManager>.instance.today).CountDays();

		public override bool completed
		{
			get
			{
				if (!fulfilled)
				{
					return failed;
				}
				return true;
			}
		}

		/// <summary>
		/// Both states compare against today, so an unfinished contract turns from open to failed
		/// on the day after endDate.
		/// </summary>
		public bool fulfilled => ManagerBehaviour<TimeManager>.instance.today <= endDate && delivered >= amount;

		public bool failed => ManagerBehaviour<TimeManager>.instance.today > endDate && delivered < amount;

		public DeliveryContract()
			: base(null, 0, null, null)
		{
		}

		public DeliveryContract(IActor issuer, int duration, float priceChange, int amount, ContractsTarget target, ProductDefinition product, ContractResult contractReward, ContractResult contractPenalty, string name)
			: base(issuer, amount, target, product)
		{
			this.duration = duration;
			reward = contractReward;
			penalty = contractPenalty;
			active = false;
			endDate = ManagerBehaviour<TimeManager>.instance.today.AddDays(duration);
			contractName = name;
			this.priceChange = priceChange;
			// The price is fixed at creation from the market price at that moment.
			price = ManagerBehaviour<GlobalMarket>.instance.GetFinalPrice(product) * priceChange;
		}

		public void Reject()
		{
			// Moving the end date into the past makes an undelivered contract count as failed.
			endDate = ManagerBehaviour<TimeManager>.instance.today.AddDays(-1);
		}

		public override bool RegisterContract(IActor actor)
		{
			if (!base.RegisterContract(actor))
			{
				return false;
			}
			// Duration is reset to the days left, because an offer can be accepted some days after
			// it was generated.
			duration = (endDate - ManagerBehaviour<TimeManager>.instance.today).CountDays();
			return true;
		}

		public override void Apply()
		{
			// Does nothing until the contract is fulfilled or failed.
			if (!completed)
			{
				return;
			}

			// Example: when fulfilled, the issuer pays reward.money to the accepting actor; when
			// failed, the accepting actor pays penalty.money to the issuer.
			ContractResult reward = fulfilled ? this.reward : this.penalty;
			var rewardReceiver = fulfilled ? this.acceptedActor.Get<IMoneyAgent>() : this.issuer.Get<IMoneyAgent>();
			var penaltyPayer = failed ? this.acceptedActor.Get<IMoneyAgent>() : this.issuer.Get<IMoneyAgent>();
			ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(penaltyPayer, rewardReceiver, reward.money, ManagerBehaviour<MoneyManager>.instance.contracts, target.transform.position);
		}

		public override void ClearContract()
		{
			// The cast relies on the issuer being a settlement.
			base.ClearContract();
			(issuer as SettlementBase).contracts.CompleteContract();
		}

		public override string ToString()
		{
			return contractName;
		}
	}
}
