/*
 * Derives the region panel's visibility flags, prices and actions from the bound building's
 * region, the active player and several singleton managers. Apart from the cached resource list,
 * every value is read again on each get. The blocking flags (no HQ, permit already owned,
 * assistant lock, rival HQ) feed cannotAuctionOrPurchasePermitUiVisible, which in turn gates
 * startAuctionUiVisible. Auction, offer and grant actions pass the region and fullPermit to the
 * permit, auction and purchase-agent code, which makes the actual changes.
 */
using System.Collections.Generic;
using System.Linq;
using Campaign;
using UnityEngine;

namespace ProjectAutomata;

/// <summary>
/// Region panel: resources, permit ownership, auctions and buy offers between players.
/// </summary>
[LocalizedType]
public class RegionTabViewModel : BuildingPanelModuleViewModel
{
	/// <summary>
	/// The one permit type passed to every ownership, cost, auction and grant call in this class.
	/// </summary>
	[GameDataObjectProperty(typeof(PermitType))]
	public PermitType fullPermit;

	/// <summary>
	/// Next site position per product for LookAtResource; a product with no entry starts at 0
	/// because TryGetValue yields the default int.
	/// </summary>
	private Dictionary<ProductDefinition, int> _lookAtResourcesIndex = new Dictionary<ProductDefinition, int>();

	/// <summary>
	/// Filled on the first read of availableResources and reused on later reads.
	/// </summary>
	private List<ProductDefinition> _availableResources;

	public Region region => building?.region;

	public int tileCount => region?.tiles.count ?? 0;

	public List<ProductDefinition> availableResources
	{
		get
		{
			// With no region the result is null, not an empty list, so bindings must handle null.
			if (!region)
			{
				return null;
			}
			// Built once and cached; water resources are left out of the list.
			if (_availableResources == null)
			{
				_availableResources = new List<ProductDefinition>();
				foreach (ProductDefinition key in region!.availableResources.Keys)
				{
					if (!ManagerBehaviour<RegionManager>.instance.waterResources.Contains(key))
					{
						_availableResources.Add(key);
					}
				}
				// The ordinal name sort makes the list order independent of the dictionary's key
				// order.
				_availableResources.Sort((ProductDefinition x, ProductDefinition y) => string.Compare(x.productName, y.productName, System.StringComparison.Ordinal));
			}
			return _availableResources;
		}
	}

	/// <summary>
	/// An active actor that is not an IPlayer counts as having no HQ.
	/// </summary>
	public bool activePlayerHqBuilt => (Player.activeActor as IPlayer)?.hqBuilt ?? false;

	public bool noHeadquartersUiVisible => !activePlayerHqBuilt;

	public bool ownsFullPermit
	{
		get
		{
			if (region != null)
			{
				return ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(Player.activeActor, region, fullPermit);
			}
			return false;
		}
	}

	/// <summary>
	/// Shown only once the HQ check passes, so the no-HQ message takes precedence over this one.
	/// </summary>
	public bool permitAlreadyOwnedUiVisible => !noHeadquartersUiVisible && ownsFullPermit;

	public bool auctionIsLockedByAssistant
	{
		get
		{
			if (ManagerBehaviour<CampaignController>.instance)
			{
				return ManagerBehaviour<CampaignController>.instance.auctionsRestricted;
			}
			return false;
		}
	}

	/// <summary>
	/// Hidden whenever the rival-HQ, no-HQ or already-owned message applies, so each of those
	/// outranks the assistant lock.
	/// </summary>
	public bool auctionIsLockedByAssistantUiVisible => auctionIsLockedByAssistant && !otherPlayerHasHQInThisRegion && !noHeadquartersUiVisible && !permitAlreadyOwnedUiVisible;

	/// <summary>
	/// True when any of the blocking states applies; only when none does does the answer depend on
	/// a rival HQ in this region.
	/// </summary>
	public bool cannotAuctionOrPurchasePermitUiVisible
	{
		get
		{
			if (!noHeadquartersUiVisible && !permitAlreadyOwnedUiVisible && !auctionIsLockedByAssistant)
			{
				return otherPlayerHasHQInThisRegion;
			}
			return true;
		}
	}

	public bool otherPlayerHasHQInThisRegion
	{
		get
		{
			if (region == null)
			{
				return false;
			}
			// Only the holder of the full permit is checked, and the active player never counts as
			// the other player.
			IPlayer iPlayer = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region, fullPermit) as IPlayer;
			if (iPlayer == null || (object)iPlayer == Player.activeActor)
			{
				return false;
			}
			if (!iPlayer.hqBuilt)
			{
				return false;
			}
			return iPlayer.hq.region == region;
		}
	}

	public bool startAuctionUiVisible
	{
		get
		{
			// An auction can start only when nobody holds the full permit and nothing else blocks
			// it.
			if (ManagerBehaviour<ScenarioManager>.instance.PermitsCanBeAuctionedOrPurchasedFromOtherPlayers() && activePlayerHqBuilt && ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region, fullPermit) == null)
			{
				return !cannotAuctionOrPurchasePermitUiVisible;
			}
			return false;
		}
	}

	public bool permitAlreadyAuctionedUiVisible => ManagerBehaviour<AuctionsManager>.instance.HasPermitAuction(region, fullPermit);

	public string regionWorth
	{
		get
		{
			if (!region)
			{
				return "0";
			}
			// Passing null asks for the owner of any permit, not just the full one, when valuing
			// the region.
			IActor permitOwner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region, null);
			// Valuation needs both components on the owner; with no owner or a missing component,
			// the plain permit cost is shown instead.
			if (permitOwner != null && permitOwner.Get<CompanyStats>() && permitOwner.Get<RegionPurchaseAgent>())
			{
				return Currency.ToString(permitOwner.Get<CompanyStats>().ComputeRegionValue(region, permitOwner.Get<RegionPurchaseAgent>().assetsValueMultiplier));
			}
			return Currency.ToString(ManagerBehaviour<PermitManager>.instance.GetPermitCost(region, fullPermit));
		}
	}

	private float startingBid
	{
		get
		{
			if (region != null)
			{
				// The opening bid equals the permit manager's cost for the full permit in this
				// region.
				return ManagerBehaviour<PermitManager>.instance.GetPermitCost(region, fullPermit);
			}
			return 0f;
		}
	}

	public string startingBidCurrencyString => Currency.ToString(startingBid);

	public bool canAffordStartingBid => Player.activeActor.money.CanPayWithoutGoingNegative(startingBid);

	public int permitAuctionCooldown
	{
		get
		{
			if (region == null)
			{
				return 0;
			}
			return region!.permitAuctionCooldown;
		}
	}

	public bool permitAuctionCooldownUiVisible
	{
		get
		{
			// While an auction for this permit exists, the cooldown line stays hidden even if the
			// counter is above zero.
			if (!permitAlreadyAuctionedUiVisible)
			{
				return permitAuctionCooldown > 0;
			}
			return false;
		}
	}

	public bool cannotAffordStartingBidUiVisible
	{
		get
		{
			// The cost warning appears only when neither the running-auction message nor the
			// cooldown message is shown.
			if (!permitAlreadyAuctionedUiVisible && !permitAuctionCooldownUiVisible)
			{
				return !canAffordStartingBid;
			}
			return false;
		}
	}

	public bool purchasePermitUiVisible
	{
		get
		{
			if (!ManagerBehaviour<ScenarioManager>.instance.PermitsCanBeAuctionedOrPurchasedFromOtherPlayers())
			{
				return false;
			}
			if (region == null)
			{
				return false;
			}
			if (!activePlayerHqBuilt)
			{
				return false;
			}
			// Each check below returns false in turn; buying is offered only when another player
			// holds the full permit and has built an HQ in a different region.
			IPlayer iPlayer = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region, fullPermit) as IPlayer;
			if (iPlayer == null)
			{
				return false;
			}
			if (!iPlayer.hqBuilt)
			{
				return false;
			}
			// Cannot buy a region that holds its owner's HQ.
			if (iPlayer.hq.region == region)
			{
				return false;
			}
			if ((object)iPlayer == Player.activeActor)
			{
				return false;
			}
			return true;
		}
	}

	public float permitPurchaseCost
	{
		get
		{
			if (region == null)
			{
				return 0f;
			}
			// Assumes the owner has CompanyStats and RegionPurchaseAgent.
			IActor permitOwner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region);
			if (permitOwner == null)
			{
				return 0f;
			}
			return permitOwner.Get<CompanyStats>().ComputeRegionValue(region, permitOwner.Get<RegionPurchaseAgent>().assetsValueMultiplier);
		}
	}

	public string permitPurchaseCostCurrencyString => Currency.ToString(permitPurchaseCost);

	public bool canAffordPurchaseCost => Player.activeActor.money.CanPayWithoutGoingNegative(permitPurchaseCost);

	public int purchasePermitCooldown
	{
		get
		{
			if (region == null)
			{
				return 0;
			}
			return region!.permitPurchaseCooldown;
		}
	}

	public bool purchasePermitCooldownUiVisible => purchasePermitCooldown > 0;

	public bool cannotAffordPurchaseCostUiVisible
	{
		get
		{
			// A purchase cooldown hides the cost warning, in the same order as the auction flags.
			if (!purchasePermitCooldownUiVisible)
			{
				return !canAffordPurchaseCost;
			}
			return false;
		}
	}

	public bool scenarioEditCanAcquirePermit
	{
		get
		{
			// Free acquisition in scenario editing needs an HQ, no rival HQ here and no full
			// permit yet; the scenario manager's rule decides the rest.
			if (activePlayerHqBuilt && !otherPlayerHasHQInThisRegion && !ownsFullPermit)
			{
				return ManagerBehaviour<ScenarioManager>.instance.PermitsAreAcquiredForFree();
			}
			return false;
		}
	}

	/// <summary>
	/// Each call moves the camera to the next matching site, cycling; e.g. with 3 sites the index
	/// goes 0,1,2,0.
	/// </summary>
	public void LookAtResource(ProductDefinition product)
	{
		// Keeps only the region's sites for this product, in the region's own order.
		ResourceSite[] array = region!.resourceSites.Where((ResourceSite s) => s.product == product).ToArray();
		if (array.Length != 0)
		{
			_lookAtResourcesIndex.TryGetValue(product, out var value);
			// The stored index is clamped before use, then advanced modulo the current site count,
			// so it wraps back if the site list has shrunk since the last call.
			ManagerBehaviour<CameraManager>.instance.LookAt(array[Mathf.Clamp(value, 0, array.Length)].center, LookAtMovementType.IMMEDIATE, 1f);
			value = (value + 1) % array.Length;
			_lookAtResourcesIndex[product] = value;
		}
	}

	public void AuctionPermit()
	{
		// The permit manager starts the auction; this method only passes along the active player,
		// region and full permit.
		ManagerBehaviour<PermitManager>.instance.AuctionPermit(Player.activeActor, region, fullPermit);
	}

	public void OpenAuction()
	{
		ManagerBehaviour<AuctionUIPanel>.instance.Open();
	}

	/// <summary>
	/// The offer uses the owner's own region valuation, and the owner's agent decides whether to
	/// accept.
	/// </summary>
	public void MakePermitPurchaseOffer()
	{
		if (region != null)
		{
			// The owner must have an AiPlayerRegionPurchaseAgent and CompanyStats; the offer goes
			// to that agent's evaluation instead of transferring ownership here.
			IActor permitOwner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region);
			AiPlayerRegionPurchaseAgent aiPlayerRegionPurchaseAgent = permitOwner.Get<AiPlayerRegionPurchaseAgent>();
			int offeredPrice = permitOwner.Get<CompanyStats>().ComputeRegionValue(region, aiPlayerRegionPurchaseAgent.assetsValueMultiplier);
			aiPlayerRegionPurchaseAgent.EvaluatePermitPurchaseOffer(region, Player.activeActor, offeredPrice);
		}
	}

	public void GivePermitToActivePlayer()
	{
		// Grants the permit if nobody holds it, otherwise transfers ownership at a price of 0.
		if (ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region, fullPermit) == null)
		{
			ManagerBehaviour<PermitManager>.instance.GrantPermitToActor(region, fullPermit, Player.activeActor);
		}
		else
		{
			// Unlike the grant branch, this branch goes through the purchase agent's static
			// transfer instead of the permit manager.
			RegionPurchaseAgent.TransferRegionOwnership(region, Player.activeActor, 0);
		}
	}
}
