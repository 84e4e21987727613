/*
 * Supplies a settlement panel with population, a growth label, shops, sought products, PR event
 * details, permit status and a way to reset the settlement. Awake builds a name-sorted list of
 * type rows; each row's Select calls SetSettlementType, which routes through ResetAndSpawn with
 * the population clamped to the top tier's maximum. While enabled, the module listens to the
 * settlement's advancement updates and copies each contract's product into seekedProduct. Values
 * are read from building.settlement on every access, and most fall back to empty, zero, false or
 * null when there is none.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata;

[LocalizedType]
public class SettlementUiViewModel : BuildingPanelModuleViewModel
{
	public class SettlementTypeViewModel
	{
		public SettlementUiViewModel parentViewModel { get; }

		public SettlementType type { get; }

		public string typeName => type?.settlementTypeName;

		public bool isSelected
		{
			get
			{
				if (settlement != null)
				{
					// A row counts as selected when its type equals the settlement's current type.
					return settlement.type == type;
				}
				return false;
			}
		}

		private SettlementBase settlement => parentViewModel.settlement;

		public SettlementTypeViewModel(SettlementUiViewModel parentViewModel, SettlementType type)
		{
			this.parentViewModel = parentViewModel;
			this.type = type;
		}

		public void Select()
		{
			parentViewModel.SetSettlementType(type);
		}
	}

	[GameDataObjectProperty(typeof(PermitType))]
	public PermitType requiredPermit;

	[GameDataObjectProperty(typeof(BuildingTag))]
	public BuildingTag shopTag;

	private LazyComponentRef<PrAndMarketingEventSource> _prAndMarketingEventSource;

	public int plannedProductionMaxItems = 6;

	[Header("Localized Text")]
	[TextArea]
	public string stagnatingText = "Stagnating";

	[TextArea]
	public string growingText = "Growing";

	[TextArea]
	public string prosperingText = "Prospering";

	[TextArea]
	public string bloatedText = "Bloated";

	[TextArea]
	public string waitingText = "Waiting For Sponsor";

	public List<ProductDefinition> seekedProduct = new List<ProductDefinition>();

	public List<ProductDefinition> plannedProduction { get; } = new List<ProductDefinition>();

	public List<SettlementTypeViewModel> settlementTypes { get; } = new List<SettlementTypeViewModel>();

	public SettlementBase settlement => building?.settlement;

	public SettlementType settlementType => settlement?.type;

	public string settlementTypeName => settlementType?.settlementTypeName;

	public int population => settlement?.population ?? 0;

	public string populationFormatted => population.ToString("N0");

	public List<Building> shops => settlement?.buildings.Filter(shopTag);

	public bool needsProduct
	{
		get
		{
			// True when the advancement holds at least one contract; with no settlement the lifted
			// comparison of null with 0 yields false.
			return settlement?.advancement.contracts.Count > 0;
		}
	}

	public string prosperity
	{
		get
		{
			ISettlementGrowth settlementGrowth = settlement?.growth;
			if (settlementGrowth == null)
			{
				return string.Empty;
			}
			// The checks run in priority order, so a settlement that has reached its population
			// limit and is also prospering reads as bloated, and waiting for a sponsor outranks
			// both.
			if (settlementGrowth.IsWaitingForSponsor())
			{
				return waitingText;
			}
			if (settlementGrowth.populationLimitReached)
			{
				return bloatedText;
			}
			if (settlementGrowth.IsProspering())
			{
				return prosperingText;
			}
			if (settlementGrowth.IsGrowing())
			{
				return growingText;
			}
			return stagnatingText;
		}
	}

	public bool playerNeedsRegionPermit
	{
		get
		{
			if (settlement)
			{
				// True only when a settlement exists and the active player lacks requiredPermit
				// for that settlement's region.
				return !PermitManager.instance.OwnsPermitForRegion(Player.activeActor, settlement.region, requiredPermit);
			}
			return false;
		}
	}

	public bool isPrAndMarketingEventActive => prAndMarketingEventSource?.activeEvent != null;

	public bool isPrAndMarketingEventForPlayer => prAndMarketingEventSource?.targetedActor == Player.activeActor;

	public string prAndMarketingEventDescription
	{
		get
		{
			if (settlement != null)
			{
				return prAndMarketingEventSource?.activeEvent?.GetFormattedDescription(settlement);
			}
			return null;
		}
	}

	public int prAndMarketingEventDuration => prAndMarketingEventSource?.daysToEventConclusion ?? 0;

	public bool canEdit => ScenarioManager.instance.CanEditSettlements();

	public bool canInteractWithPanel
	{
		get
		{
			if (settlement != null)
			{
				return !settlement.isResettingAndSpawning;
			}
			return false;
		}
	}

	public float panelOpacity
	{
		get
		{
			// The panel drops to half opacity while the settlement is resetting and spawning, or
			// when there is no settlement.
			if (!canInteractWithPanel)
			{
				return 0.5f;
			}
			return 1f;
		}
	}

	private PrAndMarketingEventSource prAndMarketingEventSource
	{
		get
		{
			if (settlement != null)
			{
				// This component is looked up on the settlement, not on the building.
				return _prAndMarketingEventSource.Get(settlement);
			}
			return null;
		}
	}

	public void CameraLookAt(Building building)
	{
		CameraManager.instance.LookAt(building, LookAtMovementType.ANIMATED, 1f);
	}

	public void ResetAndSpawn(int population, SettlementType type)
	{
		// The population is clamped before the change check, so a request of 0 becomes 1, and a
		// settlement that already has population 1 and the same type is left alone.
		population = ClampPopulation(population);
		if (settlement != null && (settlement.population != population || settlement.type != type))
		{
			settlement.ResetAndSpawn(population, type);
		}
	}

	private int ClampPopulation(int population)
	{
		SettlementTier tier = settlement.tier;
		// Follows nextTier to the last tier; that tier's threshold max is the upper bound, and 1
		// is the lower bound.
		while (tier.nextTier != null)
		{
			tier = tier.nextTier;
		}
		return Mathf.Clamp(population, 1, tier.threshold.max);
	}

	private void SetSettlementType(SettlementType type)
	{
		if (settlement != null)
		{
			// Keeps the current population and changes only the type, still going through the
			// clamp and change check.
			ResetAndSpawn(settlement.population, type);
		}
	}

	private void Awake()
	{
		foreach (SettlementType type in GameData.instance.GetAssetsRO(typeof(SettlementType)))
		{
			SettlementTypeViewModel item = new SettlementTypeViewModel(this, type);
			settlementTypes.Add(item);
		}
		// Ordinal sorting by type name fixes the row order regardless of the order in which assets
		// are returned.
		settlementTypes.Sort((SettlementTypeViewModel lhs, SettlementTypeViewModel rhs) => string.CompareOrdinal(lhs.type.settlementTypeName, rhs.type.settlementTypeName));
	}

	private void OnEnable()
	{
		if (settlement != null && settlement.advancement != null)
		{
			settlement.advancement.onAdvancementUpdated += AdvancementUpdated;
			// Calling the handler once right after subscribing fills seekedProduct without waiting
			// for the next update.
			AdvancementUpdated(settlement.advancement);
		}
	}

	private void OnDisable()
	{
		if (settlement != null && settlement.advancement != null)
		{
			// Unsubscribing when disabled stops a hidden panel from rebuilding seekedProduct.
			settlement.advancement.onAdvancementUpdated -= AdvancementUpdated;
		}
	}

	private void AdvancementUpdated(SettlementAdvancement advancement)
	{
		// The list is rebuilt from scratch with one entry per contract, so a product sought by two
		// contracts appears twice.
		seekedProduct.Clear();
		foreach (AdvancementContract contract in advancement.contracts)
		{
			seekedProduct.Add(contract.product);
		}
	}
}
