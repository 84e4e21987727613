/*
 * Runs a building's recipe-based production. Each Update adds productionFactor to a frame counter
 * and asks CanStartProducing whether the current recipe's ingredients are in storage and its
 * results can be reserved; if so, it appends the delegate returned by StartProducing to a list of
 * production lines. Every line is ticked with the frame time, its workAmount feeds the efficiency
 * counters, and a completed line is dropped and FinishProduction records the output. Subclasses
 * supply StartProducing and GetProgress and move goods with ConsumeIngredients,
 * ReserveProductionResultSlots and DeliverProductionResults through the shared storage and
 * openReservations list. Month and year callbacks roll totals, log efficiency and prune old
 * history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace ProjectAutomata;

[SavegameEntityComponent]
public class RecipeUser : BuildingBehaviour, ICopyableSettings, IBuildingBuiltCallbackReceiver, IDiscoverable
{
	/// <summary>
	/// One tick's result from a production line: the work done this tick, whether the line has
	/// finished, and whether finishing should skip FinishProduction.
	/// </summary>
	public struct ProductionStatus
	{
		public int workAmount;

		public bool complete;

		/// <summary>
		/// When set together with complete, Update removes the line without calling
		/// FinishProduction, so no output, totals or events are recorded for it.
		/// </summary>
		public bool ignoreProduction;

		public ProductionStatus(int workAmount, bool complete, bool ignoreProduction = false)
		{
			this.workAmount = workAmount;
			this.complete = complete;
			this.ignoreProduction = ignoreProduction;
		}
	}

	public delegate void ProductionCompleteDelegate(Building building, ProductDefinition product, int amount);

	/// <summary>
	/// Called once per Update with Time.deltaTime; the returned workAmount is summed into
	/// framesSpentProducing and into the stalled check for the product icon.
	/// </summary>
	public delegate ProductionStatus ProductionUpdateDelegate(float timeDelta);

	/// <summary>
	/// Invoked by NewRecipeWasSelected with this user, the previous recipe and the new current
	/// recipe, in that order.
	/// </summary>
	public class RecipeEvent : UnityEvent<RecipeUser, Recipe, Recipe>
	{
	}

	/// <summary>
	/// PUT reservation handles taken on productStorage by ReserveProductResultSlot.
	/// DeliverProductionResults removes the one it uses. Owner and recipe changes return them all
	/// to the pool and clear the list. OnDestroy returns them to the pool.
	/// </summary>
	[SavegameSerialized]
	public List<StorageReservationHandle> openReservations = new List<StorageReservationHandle>();

	/// <summary>
	/// Cache filled on first access by productStorage, so GetComponent runs only while it is still
	/// null.
	/// </summary>
	private IProductStorage _storage;

	[GameDataObjectProperty(typeof(Recipe), null)]
	public Recipe initialRecipe;

	/// <summary>
	/// Base rate; GetFinalProductionSpeed multiplies it by the owner and efficiency modifiers, and
	/// GetFinalProductionTime divides the recipe's gameDays by the result.
	/// </summary>
	public float productionSpeed;

	[GameDataObjectProperty(typeof(Recipe), null)]
	[FormerlySerializedAs("AvailableRecipes")]
	public Recipe[] availableRecipes;

	[GameDataObjectProperty(typeof(AnalysisItemDefinition), null)]
	public AnalysisItemDefinition productionAnalysisItemDef;

	[GameDataObjectProperty(typeof(AnalysisItemDefinition), null)]
	public AnalysisItemDefinition efficiencyAnalysisItemDef;

	public Stat producedGoodsStat;

	[SavegameSerialized]
	protected Recipe _currentRecipe;

	[SavegameSerialized]
	public int producedLastMonth;

	[SavegameSerialized]
	public int producedThisMonth;

	[SavegameSerialized]
	public int totalProduced;

	[SavegameSerialized]
	public AverageStatistic currentProducedAverage;

	[SavegameSerialized]
	protected ProductInfoCollection producedGoods = new ProductInfoCollection();

	[SavegameSerialized]
	protected ProductInfoCollection consumedGoods = new ProductInfoCollection();

	/// <summary>
	/// Grows by productionFactor every frame, whether or not anything is produced. OnMonthEnd
	/// divides framesSpentProducing by it to get the efficiency percentage and then resets both.
	/// </summary>
	[SavegameSerialized]
	protected float productionFrames;

	[SavegameSerialized]
	protected float framesSpentProducing;

	[FormerlySerializedAs("_productIconPrefab")]
	public ProductIcon productIconPrefab;

	[FormerlySerializedAs("_productIcon")]
	public ProductIcon productIcon;

	[SerializeField]
	public float productIconUpdaterInterval = 1f;

	private float _productIconUpdateTime;

	public RecipeEvent onRecipeChanged = new RecipeEvent();

	/// <summary>
	/// Active production delegates, each ticked every Update. Clearing them on an owner or recipe
	/// change abandons any work in progress without calling FinishProduction.
	/// </summary>
	private List<ProductionUpdateDelegate> productionLines = new List<ProductionUpdateDelegate>();

	private LazyComponentRef<IBuildingEfficiency> _efficiency;

	public IProductStorage productStorage
	{
		get
		{
			if (_storage == null)
			{
				_storage = GetComponent<IProductStorage>();
			}
			return _storage;
		}
	}

	/// <summary>
	/// When the owner has a tech tree agent, the returned sequence is a deferred Where over
	/// availableRecipes that keeps only recipes the agent reports as unlocked; without an agent,
	/// every available recipe is returned.
	/// </summary>
	public IEnumerable<Recipe> knownRecipes
	{
		get
		{
			ITechTreeAgent techTree = building.buildingOwner.Get<ITechTreeAgent>();
			if (techTree != null)
			{
				return availableRecipes.Where(delegate(Recipe recipe)
				{
					ITechTreeAgent techTreeAgent = techTree;
					return techTreeAgent?.IsRecipeUnlocked(recipe) == true;
				});
			}
			return availableRecipes;
		}
	}

	public Recipe currentRecipe
	{
		get
		{
			return _currentRecipe;
		}
		set
		{
			// Assigning the recipe already in use does nothing, so storage, reservations and
			// running lines are kept.
			if (_currentRecipe != value)
			{
				Recipe oldRecipe = _currentRecipe;
				_currentRecipe = value;
				if (productIcon != null)
				{
					productIcon.SetProductIcon(_currentRecipe.SvgIcon);
				}
				// Runs after the field is updated, so NewRecipeWasSelected sees the new recipe as
				// currentRecipe and receives the old one as its argument.
				NewRecipeWasSelected(oldRecipe);
			}
		}
	}

	/// <summary>
	/// The first entry of the current recipe's result, or null when there is no recipe, no result
	/// list or an empty one.
	/// </summary>
	public Product currentOutput
	{
		get
		{
			if (currentRecipe == null || currentRecipe.result == null)
			{
				return null;
			}
			if (currentRecipe.result.entries.Count == 0)
			{
				return null;
			}
			return currentRecipe.result.entries[0];
		}
	}

	/// <summary>
	/// The base class always reports true and ignores writes; the false written by FinishProduction
	/// only has an effect in subclasses that override this.
	/// </summary>
	public virtual bool isProducing
	{
		get
		{
			return true;
		}
		set
		{
		}
	}

	/// <summary>
	/// Added to productionFrames each frame. It is also the per-frame work threshold below which
	/// Update reports production as stalled.
	/// </summary>
	protected virtual int productionFactor => 1;

	private IBuildingEfficiency efficiency => _efficiency.Get(this);

	public virtual void Awake()
	{
		producedThisMonth = 0;
		producedLastMonth = 0;
		// OnMonthEnd adds each month's producedThisMonth to this average.
		currentProducedAverage = new AverageStatistic(10);
	}

	public virtual void Start()
	{
		if (analysis != null)
		{
			analysis.InitializeAnalysisItemDefUsages(productionAnalysisItemDef);
			analysis.InitializeAnalysisItemDefUsages(efficiencyAnalysisItemDef);
		}
		// Only buildings owned by the active player get a product icon; OnOwnerChanged creates or
		// destroys it when ownership moves.
		if (building.GetOwner() == Player.activeActor)
		{
			productIcon = ManagerBehaviour<ObjectIconManager>.instance.CreateAndRegisterIcon(productIconPrefab, building.gameObject, "Buildings");
			if (currentOutput != null)
			{
				productIcon.SetProductIcon(currentRecipe.SvgIcon);
			}
		}
		// Also sets the icon when productIcon was already assigned on a building the active player
		// does not own.
		if (currentOutput != null && productIcon != null)
		{
			productIcon.SetProductIcon(currentRecipe.SvgIcon);
		}
		// The two time manager subscriptions are removed again in OnDestroy.
		building.onOwnerChanged += OnOwnerChanged;
		ManagerBehaviour<TimeManager>.instance.onYearEnd += OnYearEnd;
		ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
	}

	/// <summary>
	/// Creates the icon when the active player gains the building and destroys it when they lose
	/// it. In every case it releases all open reservations, which were made under the previous
	/// owner, and drops all running production lines.
	/// </summary>
	protected virtual void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner)
	{
		if (newOwner == Player.activeActor)
		{
			productIcon = ManagerBehaviour<ObjectIconManager>.instance.CreateAndRegisterIcon(productIconPrefab, building.gameObject, "Buildings");
			if (currentOutput != null)
			{
				productIcon.SetProductIcon(currentRecipe.SvgIcon);
			}
		}
		else if (oldOwner == Player.activeActor)
		{
			ManagerBehaviour<ObjectIconManager>.instance.DestroyIcon(productIcon, productIconPrefab);
		}
		foreach (StorageReservationHandle openReservation in this.openReservations)
		{
			ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(openReservation);
		}
		this.openReservations.Clear();
		productionLines.Clear();
	}

	public bool CanBeDiscovered(IActor owner)
	{
		return owner == building.GetOwner();
	}

	protected virtual ProductionUpdateDelegate StartProducing()
	{
		return null;
	}

	private void Update()
	{
		// Counts every frame, including idle ones, so idle time lowers the monthly efficiency
		// figure.
		productionFrames += productionFactor;
		// At most one new production line is started per frame.
		if (CanStartProducing())
		{
			productionLines.Add(StartProducing());
		}
		float amountProducedThisFrame = 0f;
		for (int i = 0; i < productionLines.Count; i++)
		{
			ProductionStatus status = productionLines[i](Time.deltaTime);
			amountProducedThisFrame += (float)status.workAmount;
			framesSpentProducing += status.workAmount;
			if (status.complete)
			{
				// The decrement makes the next iteration revisit this index, which now holds the
				// line that followed the removed one.
				productionLines.RemoveAt(i--);
				if (!status.ignoreProduction)
				{
					FinishProduction();
				}
			}
		}
		// Stalled when this frame's total work is below productionFactor. For example, with factor
		// 1, a single line returning workAmount 0 gives 0 < 1, which is stalled; two lines
		// returning 1 each give 2, which is not.
		UpdateProductIcon(GetProgress(), amountProducedThisFrame < (float)productionFactor, building.IsStateFlagSet(BuildingStateFlags.CanWork));
	}

	protected virtual float GetProgress()
	{
		return 0f;
	}

	/// <summary>
	/// Throttled: frame time accumulates and the icon refreshes once per interval, subtracting the
	/// interval so any leftover carries over. Progress is frozen while stalled, and the stalled
	/// flag is shown only while the building can work.
	/// </summary>
	private void UpdateProductIcon(float currentProgress, bool productionStalled, bool working)
	{
		if (!productIcon)
		{
			return;
		}
		_productIconUpdateTime += Time.deltaTime;
		if (!(_productIconUpdateTime < productIconUpdaterInterval))
		{
			_productIconUpdateTime -= productIconUpdaterInterval;
			if (!productionStalled)
			{
				productIcon.Progress = currentProgress;
			}
			productIcon.IsWorking = working;
			productIcon.ProductionStalled = working && productionStalled;
		}
	}

	public virtual void OnDestroy()
	{
		// The null checks let destruction finish when the time manager or pooled entity manager no
		// longer exists.
		if (ManagerBehaviour<TimeManager>.instance != null)
		{
			ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
			ManagerBehaviour<TimeManager>.instance.onYearEnd -= OnYearEnd;
		}
		foreach (StorageReservationHandle openReservation in this.openReservations)
		{
			ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance?.ReturnEntity(openReservation);
		}
		if (productIcon && ManagerBehaviour<ObjectIconManager>.instance)
		{
			ManagerBehaviour<ObjectIconManager>.instance.DestroyIcon(productIcon, productIconPrefab);
		}
	}

	/// <summary>
	/// Tries initialRecipe first, then availableRecipes[0]. If the owner has a tech tree agent and
	/// that choice is locked, it switches to the first unlocked available recipe. If none is
	/// unlocked, the locked choice stays. Each assignment goes through the setter, so
	/// NewRecipeWasSelected can run more than once here.
	/// </summary>
	public Recipe SetInitialRecipe()
	{
		currentRecipe = initialRecipe;
		if (!currentRecipe)
		{
			currentRecipe = availableRecipes[0];
		}
		ITechTreeAgent techTreeAgent = building.buildingOwner.Get<ITechTreeAgent>();
		if (techTreeAgent == null || techTreeAgent.IsRecipeUnlocked(currentRecipe))
		{
			return currentRecipe;
		}
		foreach (Recipe recipe in availableRecipes)
		{
			if (techTreeAgent.IsRecipeUnlocked(recipe))
			{
				currentRecipe = recipe;
				break;
			}
		}
		return currentRecipe;
	}

	/// <summary>
	/// Records finished output but does not touch storage. The amount from result.Count(null) goes
	/// to the totals and the production analysis, while each result entry's own amount goes to
	/// onProductProduced, the dated produced history and, for the active player, producedGoodsStat.
	/// </summary>
	protected virtual void FinishProduction()
	{
		int producedAmount = currentRecipe.result.Count(null);
		totalProduced += producedAmount;
		producedThisMonth += producedAmount;
		foreach (Product product in currentRecipe.result)
		{
			this.onProductProduced?.Invoke(building, product.definition, product.amount);
		}
		if (analysis != null)
		{
			analysis.LogAnalysisData(productionAnalysisItemDef, producedAmount);
		}
		foreach (Product product in currentRecipe.result)
		{
			producedGoods.Add(product.definition, product.amount, ManagerBehaviour<TimeManager>.instance.today);
			if (producedGoodsStat != null && building.GetOwner() == Player.activeActor)
			{
				producedGoodsStat.SetValue(product.amount, true, true);
			}
		}
		isProducing = false;
	}

	public event ProductionCompleteDelegate onProductProduced;

	/// <summary>
	/// True if the produced history has any of this product dated within one GamePeriod.year before
	/// today; OnYearEnd keeps older entries from piling up.
	/// </summary>
	public bool HasProducedProduct(ProductDefinition product)
	{
		return GetProducedInRange(product, ManagerBehaviour<TimeManager>.instance.today - GamePeriod.year, ManagerBehaviour<TimeManager>.instance.today) > 0;
	}

	public bool HasConsumedProduct(ProductDefinition product)
	{
		return GetConsumedInRange(product, ManagerBehaviour<TimeManager>.instance.today - GamePeriod.year, ManagerBehaviour<TimeManager>.instance.today) > 0;
	}

	public int GetConsumedInRange(ProductDefinition product, GameDate fromDate, GameDate toDate)
	{
		return consumedGoods.GetProductInfo(product, fromDate, toDate);
	}

	/// <summary>
	/// preAlloc is passed straight through to GetInRange on the consumed history.
	/// </summary>
	public List<ProductInfoCollection.SaleInfo> GetConsumedRanged(ProductDefinition product, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
	{
		return consumedGoods.GetInRange(product, fromDate, toDate, preAlloc);
	}

	public int GetProducedInRange(ProductDefinition product, GameDate fromDate, GameDate toDate)
	{
		return producedGoods.GetProductInfo(product, fromDate, toDate);
	}

	public List<ProductInfoCollection.SaleInfo> GetProducedRanged(ProductDefinition product, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
	{
		return producedGoods.GetInRange(product, fromDate, toDate, preAlloc);
	}

	/// <summary>
	/// Production may start only with a recipe set, the CanWork flag on, every ingredient present
	/// in productStorage, and PUT space reservable for every result entry.
	/// </summary>
	protected virtual bool CanStartProducing()
	{
		if (currentRecipe == null)
		{
			return false;
		}
		if (!building.IsStateFlagSet(BuildingStateFlags.CanWork))
		{
			return false;
		}
		if (!StorageHelper.ContainsAll(productStorage, currentRecipe.ingredients, true))
		{
			return false;
		}
		if (!StorageHelper.CanReserveAll(productStorage, currentRecipe.result, StorageReservationType.PUT))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Pulls the listed products from storage and logs each one, dated today, in consumedGoods,
	/// which feeds HasConsumedProduct and the consumed range queries.
	/// </summary>
	protected void ConsumeIngredients(ProductList products)
	{
		StorageHelper.Pull(productStorage, products, null);
		foreach (Product product in (IEnumerable<Product>)products)
		{
			consumedGoods.Add(product.definition, product.amount, ManagerBehaviour<TimeManager>.instance.today);
		}
	}

	protected void ReserveProductionResultSlots(ProductList products)
	{
		foreach (Product product in products)
		{
			ReserveProductResultSlot(product);
		}
	}

	/// <summary>
	/// A failed reservation is only logged; no handle is added, so DeliverProductionResults will
	/// later take its unreserved fallback for that product.
	/// </summary>
	protected void ReserveProductResultSlot(Product product)
	{
		if (productStorage.Reserve(product.definition, product.amount, StorageReservationType.PUT, building.GetOwner(), out var handle))
		{
			openReservations.Add(handle);
		}
		else
		{
			Debug.LogError("Product storage reservation failed even tho production start was validated on recipe user!");
		}
	}

	/// <summary>
	/// For each product, it uses the first open reservation with the same definition and exactly
	/// the same amount. It removes that handle from the list and puts it into storage, logging if
	/// the amount delivered differs. If no reservation matches, it logs and falls back to a direct
	/// put.
	/// </summary>
	protected void DeliverProductionResults(ProductList products)
	{
		foreach (Product product in products)
		{
			StorageReservationHandle reservation = StorageReservationHandle.EMPTY;
			for (int i = 0; i < openReservations.Count; i++)
			{
				if (!(openReservations[i].definition != product.definition))
				{
					if (openReservations[i].amount == product.amount)
					{
						reservation = openReservations[i];
						break;
					}
				}
				// Checked for every reservation scanned before a match; it only logs reservations
				// taken on a different storage.
				if ((object)openReservations[i].storage != productStorage)
				{
					Debug.LogError($"Reservation {openReservations[i]} doesn't belong in {building.buildingName}!?!");
				}
			}
			if (!reservation.isValidHandle)
			{
				Debug.LogError("Production result delivery without reservation!?");
				if (!StorageHelper.Put(productStorage, products, building.GetOwner(), true))
				{
					Debug.LogError("Production result could not be put in storage!");
				}
			}
			else
			{
				openReservations.Remove(reservation);
				if (productStorage.Put(reservation) != product.amount)
				{
					Debug.LogError("Production result delivery result didnt match result entry!?");
				}
			}
		}
	}

	/// <summary>
	/// Keeps only stock that is an ingredient or result of the new recipe. For example, if storage
	/// holds 5 wheat and 3 flour and the new recipe turns flour into bread, only the 3 flour
	/// remain. It then releases reservations and lines, updates logistics with the new input and
	/// output lists, and notifies sibling components and onRecipeChanged listeners.
	/// </summary>
	protected virtual void NewRecipeWasSelected(Recipe oldRecipe)
	{
		// Stock is copied out first because storage is cleared before the kept products are put
		// back.
		List<Product> productsToKeep = new List<Product>();
		foreach (Product item in productStorage)
		{
			if (currentRecipe.ingredients.Count(item.definition) > 0 || currentRecipe.result.Count(item.definition) > 0)
			{
				productsToKeep.Add(Product.Create(item.definition, item.amount));
			}
		}
		this.productStorage.Clear(null);
		foreach (StorageReservationHandle openReservation in this.openReservations)
		{
			ManagerBehaviour<AdvancedPooledEntityManager<StorageReservationHandle, StorageReservation>>.instance.ReturnEntity(openReservation);
		}
		this.openReservations.Clear();
		productionLines.Clear();
		foreach (Product keptProduct in productsToKeep)
		{
			productStorage.Put(keptProduct.definition, keptProduct.amount, null);
		}
		if (logistics != null)
		{
			// Pooled lists hold the ingredient and result definitions only for the UpdateLogistics
			// call and are returned straight after.
			List<ProductDefinition> temp = ListPool<ProductDefinition>.Get();
			List<ProductDefinition> temp2 = ListPool<ProductDefinition>.Get();
			currentRecipe.ingredients.WriteAvailableProducts(temp);
			currentRecipe.result.WriteAvailableProducts(temp2);
			logistics.UpdateLogistics(temp, temp2);
			ListPool<ProductDefinition>.Return(temp);
			ListPool<ProductDefinition>.Return(temp2);
		}
		SendMessage("OnRecipeUserChangedRecipe", SendMessageOptions.DontRequireReceiver);
		if (onRecipeChanged != null)
		{
			onRecipeChanged.Invoke(this, oldRecipe, currentRecipe);
		}
	}

	public float GetFinalProductionSpeed(ProductionSpeedModifierType modifierType = ProductionSpeedModifierType.ALL)
	{
		return productionSpeed * GetProductionSpeedModifier(modifierType);
	}

	/// <summary>
	/// Flags pick which factors apply. Actor modifiers use the owner's recipe time modifier for
	/// this region and recipe; building efficiency is clamped at 0, and a missing efficiency
	/// component counts as 1. For example, an owner modifier of 1.2 with efficiency 0.5 gives 0.6.
	/// </summary>
	public float GetProductionSpeedModifier(ProductionSpeedModifierType modifierType = ProductionSpeedModifierType.ALL)
	{
		float modifier = 1f;
		if ((modifierType & ProductionSpeedModifierType.ACTOR_MODIFIERS) != ProductionSpeedModifierType.NONE)
		{
			modifier *= building.buildingOwner.modifiers.GetRecipeTimeModifier(building.region, currentRecipe);
		}
		if ((modifierType & ProductionSpeedModifierType.BUILDING_EFFICIENCY) != ProductionSpeedModifierType.NONE)
		{
			modifier *= Mathf.Max((efficiency != null) ? efficiency.efficiency : 1f, 0f);
		}
		return modifier;
	}

	/// <summary>
	/// Recipe days divided by the final speed. For example, 10 gameDays at speed 2 with modifier
	/// 0.6 gives speed 1.2 and about 8.33 days. With no recipe the result is infinity, and a zero
	/// speed with positive gameDays also gives infinity.
	/// </summary>
	public float GetFinalProductionTime(ProductionSpeedModifierType modifierType = ProductionSpeedModifierType.ALL)
	{
		if (!currentRecipe)
		{
			return float.PositiveInfinity;
		}
		return currentRecipe.gameDays / GetFinalProductionSpeed(modifierType);
	}

	/// <summary>
	/// Logs the share of counted frames that had work as a percentage; for example, 600 of 1000
	/// gives 60. If the guard fails, both counters keep accumulating into the next month. Monthly
	/// production totals shift regardless.
	/// </summary>
	private void OnMonthEnd(GameDate gd)
	{
		if (analysis && productionFrames > 0f && gd.CountDays() > 1)
		{
			analysis.LogAnalysisData(efficiencyAnalysisItemDef, 100f * (framesSpentProducing / productionFrames));
			framesSpentProducing = (productionFrames = 0f);
		}
		currentProducedAverage.Add(producedThisMonth);
		producedLastMonth = producedThisMonth;
		producedThisMonth = 0;
	}

	/// <summary>
	/// Removes produced, consumed and analysis entries dated from two years to one year before
	/// today. Entries inside the last year, the window HasProducedProduct and HasConsumedProduct
	/// check, are kept.
	/// </summary>
	private void OnYearEnd(GameDate gd)
	{
		GameDate endDate = ManagerBehaviour<TimeManager>.instance.today - GamePeriod.year;
		GameDate startDate = endDate - GamePeriod.year;
		producedGoods.Remove(startDate, endDate);
		consumedGoods.Remove(startDate, endDate);
		if (analysis)
		{
			analysis.Remove(startDate, endDate);
		}
	}

	/// <summary>
	/// Copies only the current recipe, through the setter, so the target runs its full
	/// recipe-change handling on its own storage.
	/// </summary>
	public virtual void WriteMySettingsTo(object other)
	{
		if (other is RecipeUser otherUser && otherUser)
		{
			otherUser.currentRecipe = currentRecipe;
		}
	}

	/// <summary>
	/// Picks an initial recipe only when none is set yet, so a recipe copied or loaded earlier is
	/// kept.
	/// </summary>
	public void OnBuilt(Building building)
	{
		if (!currentRecipe)
		{
			SetInitialRecipe();
		}
	}

	public void RegisterDiscoverer(BuildingDiscoverer buildingDiscoverer)
	{
	}

	public void UnregisterDiscoverer(BuildingDiscoverer buildingDiscoverer)
	{
	}

	/// <summary>
	/// Passes the post-load step on to both the produced and consumed histories.
	/// </summary>
	public virtual void AfterSavegameLoad()
	{
		producedGoods.AfterSavegameLoad();
		consumedGoods.AfterSavegameLoad();
	}
}
