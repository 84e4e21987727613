/*
 * Manages the headquarters' selectable visual configs, each of which adds percentage price
 * modifiers to the owner's products. Switching visuals first reverses the old config's modifiers
 * by applying them again with a multiplier of -1. It then applies the new config, rebuilds the
 * visualization, and charges the cost unless the config was bought before or the switch is forced.
 * Modifiers are applied on build and after a savegame load, and removed on demolish. The component
 * also sets the owner's hq, grants a permit on build, refuses duplicate, demolish and undo, and
 * decides whether the loans and research panel modules are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class Headquarters : BuildingBehaviour, IBuildModeInfo, IBuildingPanelModuleValidator, IWorldReadyListener, IBuildingBuiltCallbackReceiver
	{
		private LazyComponentRef<BuildingVisuals> _buildingVisuals;

		[SavegameSerialized]
		private List<HeadquartersVisualsConfig> _purchasedVisuals = new List<HeadquartersVisualsConfig>(); 
		
		[SavegameSerialized]
		[Obsolete("Use _visualsTypeConfig")]
		[UsedImplicitly]
		private HeadquatersVisualsType _visualsType;

		[SavegameSerialized]
		[Obsolete("Use _visualsTypeConfig")]
		[UsedImplicitly]
		private int _visualsTier;

		[SavegameSerialized]
		private HeadquartersVisualsConfig _visualsTypeConfig;

		/// <summary>
		/// The config last rendered; UpdateVisuals compares against it to skip needless rebuilds.
		/// It is not saved, so the first UpdateVisuals after a load always rebuilds.
		/// </summary>
		private HeadquartersVisualsConfig _currentVisuals;
		public HeadquartersVisualsConfig visualsType => _visualsTypeConfig;

		[GameDataObjectProperty(typeof(PermitType))]
		public PermitType permitGrantedWhenBuilt;

		[GameDataObjectProperty(typeof(MoneyBillCategory))]
		[FormerlySerializedAs("_changeVisualsBillCategory")]
		public MoneyBillCategory changeVisualsBillCategory;

		/// <summary>
		/// Sums paidToBuildAmount over every building owned by the active player, which need not be
		/// this headquarters' owner.
		/// </summary>
		public float totalAssets
		{
			get
			{
				float ret = 0;
				foreach (Building building in ManagerBehaviour<BuildingManager>.instance.buildingsList)
				{
					if (building.GetOwner() == Player.activeActor)
					{
						ret += (float)building.paidToBuildAmount;
					}
				}
				return ret;
			}
		}
		
		[GameDataObjectProperty(typeof(BuildingPanelModule))]
		public BuildingPanelModule loansBuildingPanelModule;

		[GameDataObjectProperty(typeof(BuildingPanelModule))]
		public BuildingPanelModule researchBuildingPanelModule;

		[GameDataObjectProperty(typeof(BuildingPanelModule))]
		public BuildingPanelModule contractsModule;

		public override bool removeOnPreview => false;

		public bool AreVisualsUnlocked(HeadquartersVisualsConfig type)
		{
			return GetRequiredUnlocksForVisuals(type) <= 0;
		}
		
		/// <summary>
		/// Remaining unlocks are requiredUnlocks minus the owner's unlocked count in the category,
		/// floored at 0. For example, 5 required with 3 unlocked gives 2, and 7 unlocked gives 0. A
		/// config with no category counts as unlocked.
		/// </summary>
		public int GetRequiredUnlocksForVisuals(HeadquartersVisualsConfig type)
		{
			int unlocks = type.requiredUnlocks;
			TechTreeCategory category = type.techTreeCategory;
			if (!category)
				return 0;
			int unlocked = category.CountUnlocked(building.buildingOwner.Get<ITechTreeAgent>());
			return Mathf.Max(unlocks - unlocked, 0);
		}

		/// <summary>
		/// The owner must be able to pay the full cost even for a config in _purchasedVisuals,
		/// although SetVisuals would not charge for it.
		/// </summary>
		public bool CanSetVisuals(HeadquartersVisualsConfig type)
		{
			return 
				AreVisualsUnlocked(type) &&
				_visualsTypeConfig != type &&
				building.GetOwner().Get<IMoneyAgent>().CanPay(GetVisualsCost(type));
		}

		public float GetVisualsCost(HeadquartersVisualsConfig type)
		{
			return (float) type.cost;
		}

		public Sprite GetVisualsConstructionBarIcon(HeadquartersVisualsConfig visual)
		{
			Sprite icon = _buildingVisuals.Get(this).GetReplacementVisualization(building.prefab, visual.visualizationIndex).GetComponent<IBuildingConstructionBarIconImageProvider>()?.GetIcon();
			// Falls back to the building's own icon when the replacement visualization has no icon
			// provider or the provider returns no icon.
			if(icon != null)
				return icon;
			return building.constructionBarIcon;
		}
		
		public bool SetVisuals(HeadquartersVisualsConfig type, bool force = false)
		{
			// force skips the unlock, same-config and affordability checks as well as the payment
			// below.
			if (!force && !CanSetVisuals(type))
			{
				Debug.LogError($"Cannot set visuals {type}.");
				return false;
			}

			// Old modifiers must be removed while the old config is still known; otherwise
			// switching would stack both configs' price modifiers.
			if (_visualsTypeConfig)
				ClearModifiers(building.GetOwner(), _visualsTypeConfig);

			_visualsTypeConfig = type;
			ApplyModifiers(building.GetOwner(), type);
			UpdateVisuals();
			
			if (!_purchasedVisuals.Contains(type))
			{
				if (!force)
				{
					// The cost is taken from the active player's money agent and sent to the
					// State, not from the building owner.
					ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(
						Player.activeActor.Get<IMoneyAgent>(),
						State.instance.Get<IMoneyAgent>(),
						GetVisualsCost(type),
						changeVisualsBillCategory,
						transform.position
					);
				}

				// Tier 0 is never recorded, so selecting it again without force goes through the
				// payment path each time.
				if (type.tier > 0)
					_purchasedVisuals.Add(type);
			}
			
			return true;
		}

		public void SetDefaultVisuals()
		{
			// Not forced, so it logs an error and does nothing if the default is already current,
			// locked or unaffordable.
			SetVisuals(GetDefaultVisuals());
		}

		private void UpdateVisuals()
		{
			if (_currentVisuals == _visualsTypeConfig) return;
			
			_currentVisuals = _visualsTypeConfig;
			
			_buildingVisuals.Get(this)?.RebuildVisualization();
		}

		public void OpenBuildingPanelContractsTab()
		{
			BuildingPanelHelper.OpenBuildingPanel(building, contractsModule);
		}

		private void Awake()
		{
			// Starts with the tier-0 config but applies no modifiers; that happens in OnBuilt or
			// OnWorldBecameReady.
			_visualsTypeConfig = GetDefaultVisuals();
			if (building)
			{
				building.onDemolish += OnDemolish;
			}
		}

		private void OnDestroy()
		{
			if (building)
			{
				building.onDemolish -= OnDemolish;
			}
		}

		/// <summary>
		/// Returns the first tier-0 config in game-data enumeration order, or null if there is
		/// none.
		/// </summary>
		public HeadquartersVisualsConfig GetDefaultVisuals()
		{
			foreach (HeadquartersVisualsConfig visuals in GameData.instance.GetAssetsRO(typeof(HeadquartersVisualsConfig)))
			{
				if (visuals.tier == 0)
					return visuals;
			}

			return null;
		}
		
		private void OnDemolish(Building building, IActor demolisher, IActor owner)
		{
			// Uses the owner passed by the demolish event to remove the current config's
			// modifiers.
			ClearModifiers(owner, visualsType);
		}
		
		/// <summary>
		/// Each PriceModifier value is a percentage: 10 adds 0.1 to each affected product, and
		/// ClearModifiers' multiplier of -1 adds -0.1. The set is cleared per modifier, so a
		/// product reached through several categories of one modifier gets it once. A product
		/// covered by two modifiers gets both. The pooled set goes back to the pool when done.
		/// </summary>
		private void ApplyModifiers(IActor owner, HeadquartersVisualsConfig newConfig, float multiplier = 1)
		{
			if (owner == null) return;
			
			HashSet<ProductDefinition> affectedProducts = HashSetPool<ProductDefinition>.Get();
			foreach(HeadquartersVisualsConfig.PriceModifier modifier in newConfig.priceModifiers)
			{
				affectedProducts.Clear();
				FindAffectedProducts(modifier.categories, affectedProducts);

				foreach (ProductDefinition effectedProduct in affectedProducts)
				{
					owner.modifiers.AddProductPriceModifier(modifier.modifier * 0.01f * multiplier, effectedProduct);
				}
			}
			HashSetPool<ProductDefinition>.Return(affectedProducts);
		}

		/// <summary>
		/// Collects the definition of every product that results from any recipe available to
		/// buildings in the given categories; buildings without a recipe user are skipped.
		/// </summary>
		private static void FindAffectedProducts(List<BuildingCategory> categories, ISet<ProductDefinition> productSet)
		{
			foreach (BuildingCategory category in categories)
			{
				foreach (Building building in GameData.instance.GetAssetsRO(category))
				{
					if (building.recipeUser == null) continue;
					foreach (Recipe r in building.recipeUser.availableRecipes)
					{
						foreach (Product p in r.result)
						{
							productSet.Add(p.definition);
						}
					}
				}
			}
		}

		private void ClearModifiers(IActor owner, HeadquartersVisualsConfig oldConfig)
		{
			ApplyModifiers(owner, oldConfig, -1);
		}

		/// <summary>
		/// Only AI owners are renamed. Any IPlayer owner gets this building as hq. The permit is
		/// granted only if the owner holds none of that type yet.
		/// </summary>
		public void OnBuilt(Building building)
		{
			if(building.GetOwner() is AiPlayer ai)
			{
				building.buildingName = ai.actorName;
			}

			if(building.GetOwner() is IPlayer p)
				p.hq = building;
			
			if (permitGrantedWhenBuilt)
			{
				if (!ManagerBehaviour<PermitManager>.instance.HasAnyPermits(building.GetOwner(), permitGrantedWhenBuilt))
					ManagerBehaviour<PermitManager>.instance.GrantPermitToActor(building.region, permitGrantedWhenBuilt, building.GetOwner());
			}

			ApplyModifiers(building.GetOwner(), visualsType);
		}

		public bool CanBeDuplicated()
		{
			return false;
		}

		public bool CanBeDemolished()
		{
			return false;
		}

		public bool CanBeUndone()
		{
			return false;
		}
		
		public bool IsValidatorForModule(BuildingPanelModule module)
		{
			return module == loansBuildingPanelModule || module == researchBuildingPanelModule;
		}

		/// <summary>
		/// Hides both modules from anyone but the owning active player. Loans are hidden under
		/// infinite money and research when the tech tree is off. Any other module throws, so
		/// callers must check IsValidatorForModule first.
		/// </summary>
		public bool ValidateModule(BuildingPanelModule module)
		{
			if (building.GetOwner() != Player.activeActor)
				return false;

			if (module == loansBuildingPanelModule)
				return !Player.activeActor.Get<IMoneyAgent>().infiniteMoney;
			if (module == researchBuildingPanelModule)
				return ManagerBehaviour<TechTreeManager>.instance.isEnabled;
			throw new ArgumentException();
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			UpdateVisuals();
			
			// Only a savegame load reapplies modifiers here; otherwise they come from OnBuilt.
			if(isLoadedFromSavegame)
				ApplyModifiers(building.GetOwner(), visualsType);
		}
	}
}
