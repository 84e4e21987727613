/*
 * Info widget for auctions that reward a contract. Initialize stores the auction, casts its reward
 * to ContractAuctionReward and caches the contract description. The properties then format the
 * product, price, reward total, issuer and due date. Price, reward and date need a
 * DeliveryContract; any other contract kind shows zero values or today's date.
 */
namespace ProjectAutomata
{
	using SVGImporter;
	using UnityEngine;

	public class ContractsAuctionInfoUI : AuctionInfoUI
	{
		private Auction _auction;
		private ContractAuctionReward _reward;
		private Contract contract
		{
			get
			{
				return this._reward.contract;
			}
		}

		private DeliveryContract deliveryContract
		{
			get
			{
				return this._reward.contract as DeliveryContract;
			}
		}

		public string descriptionString { get; private set; }

		public string productAmountString
		{
			get
			{
				return string.Format("{0} {1}", this.contract.amount, this.contract.product.productName);
			}
		}

		public string productPrice
		{
			get
			{
				if (this.deliveryContract == null)
				{
					return string.Format(" {0}% ({1})", 0f, Currency.ToString(0f, CurrencyFormat.AUTO, null));
				}
				// priceChange is a fraction, so 0.15 is shown as 15%.
				return string.Format(" {0}% ({1})", this.deliveryContract.priceChange * 100f, Currency.ToString(this.deliveryContract.price, CurrencyFormat.AUTO, null));
			}
		}

		public string reward
		{
			get
			{
				if (this.deliveryContract == null)
				{
					return Currency.ToString(0f, CurrencyFormat.AUTO, null) ?? "";
				}
				// The total is unit price times amount, floored to whole currency: price 2.5 for 7
				// units is 17.5, shown as 17.
				return Currency.ToString((float)Mathf.FloorToInt(this.deliveryContract.price * (float)this.contract.amount), CurrencyFormat.AUTO, null) ?? "";
			}
		}

		public SVGAsset icon
		{
			get
			{
				return this.contract.product.svgIcon;
			}
		}

		public string location
		{
			get
			{
				return this.contract.issuer.actorName;
			}
		}

		public string completionDate
		{
			get
			{
				GameDate today = ManagerBehaviour<TimeManager>.instance.today;
				if (this.deliveryContract == null)
				{
					return today.AddDays(0).ToUiString();
				}
				return today.AddDays(this.deliveryContract.remainingDays).ToUiString();
			}
		}

		public override void Initialize(Auction auction)
		{
			this._auction = auction;
			this._reward = (auction.reward as ContractAuctionReward);
			// Must run before any property is read, since every property goes through _reward.
			this.descriptionString = this._reward.contract.ToString();
		}
	}
}
