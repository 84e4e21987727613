/*
 * Builds display state for one contract. SetContract copies names, icon and amount once, and for a
 * delivery contract it also copies reward, penalty, end date and price figures. Those copies stay
 * stale until SetContract runs again, while delivered, active, timeProgress and expired read the
 * contract live. The action methods reject an offered delivery contract, pay out an advancement
 * contract, or open the matching building panel tab.
 */
using SVGImporter;
using UnityEngine;
namespace ProjectAutomata
{
	public class ContractUIView
	{
		private Building _settlementCenter;
		public Contract baseContract { get; private set; }
		public DeliveryContract contract => baseContract as DeliveryContract;
		public string endDateString { get; private set; }
		public string descriptionString { get; private set; }
		public string amountString { get; private set; }
		public int remainingDays { get; private set; }
		public string destination { get; private set; }
		public int delivered => baseContract.delivered;
		public int amount { get; private set; }
		/// <summary>
		/// Without a delivery contract (none set, or an advancement contract) this reports true.
		/// </summary>
		public bool active => contract?.active ?? true;
		public SVGAsset icon { get; private set; }
		public string productName { get; private set; }
		public ProductDefinition product { get; private set; }
		public string productPriceString { get; private set; }
		public int priceChange { get; private set; }
		public string cumulativeRewardString { get; private set; }
		/// <summary>
		/// A safe cast, so a baseContract that is not an AdvancementContract yields false.
		/// </summary>
		public bool canPayOut => (baseContract as AdvancementContract)?.CanPayOut(Player.activeActor) ?? false;
		public string payoutSum => Currency.ToString((baseContract as AdvancementContract)?.payOutSum ?? 0f);
		public float timeProgress
		{
			get
			{
				if (contract != null && contract.active)
				{
					// Example: duration 30 with 12 days remaining gives 1 - 0.4 = 0.6. Inactive or
					// non-delivery contracts show 1.
					return 1f - (float)contract.remainingDays / (float)contract.duration;
				}
				return 1f;
			}
		}
		public Building contextBuilding
		{
			get
			{
				// Offered (inactive) and non-delivery contracts point to the issuing settlement's
				// regional building. Active delivery contracts point to the human player's
				// headquarters.
				if (!(contract?.active ?? false))
				{
					return _settlementCenter;
				}
				return Player.humanPlayer.hq;
			}
		}
		public bool expired
		{
			get
			{
				if (baseContract != null)
				{
					return baseContract.completed;
				}
				return false;
			}
		}
		public ContractResultUIView reward { get; private set; }
		public ContractResultUIView penalty { get; private set; }
		public SettlementBase settlement => baseContract.issuer as SettlementBase;
		public ContractUIView(Contract contract = null)
		{
			if (contract != null)
			{
				SetContract(contract);
			}
		}
		public void SetContract(Contract contract)
		{
			baseContract = contract;
			destination = contract.issuer.actorName;
			amount = contract.amount;
			icon = contract.product.svgIcon;
			descriptionString = contract.ToString();
			amountString = $"{contract.amount} {contract.product.productName}";
			productName = contract.product.productName;
			product = contract.product;
			if (baseContract as DeliveryContract != null)
			{
				reward = new ContractResultUIView(this.contract.reward);
				penalty = new ContractResultUIView(this.contract.penalty);
				// The end date is today plus the remaining days, fixed at the time SetContract
				// runs.
				endDateString = ManagerBehaviour<TimeManager>.instance.today.AddDays(this.contract.remainingDays).ToUiString();
				remainingDays = this.contract.remainingDays;
				productPriceString = Currency.ToString(this.contract.price);
				// Turns the fraction into a floored whole percent: 0.125 gives 12, and -0.125
				// gives -13.
				priceChange = Mathf.FloorToInt(this.contract.priceChange * 100f);
				// Price times amount, floored and formatted with group separators. For example,
				// 2.5 × 10 gives "25".
				cumulativeRewardString = Mathf.FloorToInt(this.contract.price * (float)contract.amount).ToString("N0");
			}
			// This is null when the issuer is not a settlement. contextBuilding is then null for
			// offered contracts, and OpenBuildingPanelOnClick returns early.
			_settlementCenter = settlement?.region.regionalBuilding;
		}
		public void RejectContract()
		{
			// Only an offered, not yet active, delivery contract can be rejected. The settlement's
			// contracts list is then called too.
			if (contract != null && !contract.active)
			{
				contract.Reject();
				settlement?.contracts.RejectContract();
			}
			else
			{
				UnityEngine.Debug.LogError("Cannot reject a missing or active contract");
			}
		}
		public void OpenBuildingPanelOnClick()
		{
			if (!contextBuilding || baseContract == null)
			{
				return;
			}
			if (baseContract as DeliveryContract != null)
			{
				// Active contracts open the headquarters contracts tab. Offered contracts open the
				// town center's contracts tab.
				if (contract.active)
				{
					contextBuilding.GetComponent<Headquarters>().OpenBuildingPanelContractsTab();
				}
				else
				{
					contextBuilding.GetComponent<TownCenter>().OpenBuildingPanelContractsTab();
				}
			}
			else if (baseContract as AdvancementContract != null)
			{
				// Goes through _settlementCenter directly. For an advancement contract this is the
				// same building contextBuilding returns.
				_settlementCenter.GetComponent<TownCenter>()?.OpenBuildingPanelAdvancementTab();
			}
		}
		public void PayOutContract()
		{
			// canPayOut is false unless baseContract is an AdvancementContract, so this cast
			// cannot fail.
			if (canPayOut)
			{
				((AdvancementContract)baseContract).PayOut(Player.activeActor);
			}
		}
	}
}
