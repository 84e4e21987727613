/*
 * Runs a settlement shop that picks a set of products, works out how much of each is demanded, and
 * sells goods that actors have delivered on those actors' behalf. Deliveries are credited to the
 * delivering actor through the storage put callback. ConsumeStoredProducts then pulls goods up to
 * demand, pays each actor, and records per-day unit counts, money values, demand and remaining
 * stock in dated collections. Initialize runs once, from either OnBuilt or OnWorldBecameReady: it
 * chooses tagged products with a region-seeded shuffle, computes demand and assigns tiered price
 * modifiers, which are re-assigned whenever a random day countdown runs out. Year end prunes old
 * history, and deregistering an actor drops its records and the goods it delivered. Maps keyed by
 * actor are converted to lists keyed by actor id for saving and rebuilt after loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.Serialization;
using Random = System.Random;

namespace ProjectAutomata
{
  [SavegameEntityComponent]
  public class Shop : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IWorldReadyListener, IKillable, IAutoMaxAcceptedProvider
  {
    [GameDataObjectProperty(typeof(SettlementType), null)]
    public List<SettlementType> settlementTypes;
    [GameDataObjectProperty(typeof(SettlementTier), null)]
    public List<SettlementTier> settlementTiers;
    [GameDataObjectProperty(typeof(FormulaCategory), null)]
    public FormulaCategory demandFormulaCategory;
    /// <summary>
    /// Any product carrying at least one of these tags is a candidate in GetValidProducts.
    /// </summary>
    [GameDataObjectProperty(typeof(ProductTag), null)]
    [SavegameSerialized]
    public ProductTag[] soldTags;
    /// <summary>
    /// Upper bound on how many shuffled candidates Initialize keeps in sold.
    /// </summary>
    [FormerlySerializedAs("_maxProducts")]
    public int maxProducts = 9;
    /// <summary>
    /// Used by UpdatePriceModifiers when the settlement defines no tiers, and by GetShopModifier
    /// for products without an entry.
    /// </summary>
    [FormerlySerializedAs("_defaultModifier")]
    public float defaultModifier;
    /// <summary>
    /// Inclusive bounds for the random countdown that UpdatePriceModifiers sets between updates.
    /// </summary>
    [FormerlySerializedAs("_minDaysBetweenPriceUpdates")]
    public int minDaysBetweenPriceUpdates = 45;
    [FormerlySerializedAs("_maxDaysBetweenPriceUpdates")]
    public int maxDaysBetweenPriceUpdates = 90;
    /// <summary>
    /// When false, OnDayEnd never calls UpdatePriceModifiers again, so the modifiers set during
    /// Initialize stay in place.
    /// </summary>
    [FormerlySerializedAs("_updatePriceModifiers")]
    public bool updatePriceModifiers;
    [FormerlySerializedAs("_mostDemandedProductChangedNotificaation")]
    [FormerlySerializedAs("mostDemandedProductChangedNotificaation")]
    [GameDataObjectProperty(typeof(NotificationSpecification), null)]
    public NotificationSpecification mostDemandedProductChangedNotification;
    /// <summary>
    /// Passed to the demand formula as shopModifier.
    /// </summary>
    [FormerlySerializedAs("_demandModifier")]
    public int demandModifier;

    /// <summary>
    /// Products on sale; after each UpdatePriceModifiers call they are ordered by last month's
    /// sales, and a product's index picks its price tier.
    /// </summary>
    [Header("Runtime Debug")]
    [GameDataObjectProperty(typeof(ProductDefinition), null)]
    [SavegameSerialized]
    public List<ProductDefinition> sold;
    [SavegameSerialized]
    private PriceModifiers _priceModifiers = new PriceModifiers();
    /// <summary>
    /// Per actor, the units of each product it has put into storage and not yet sold; only these
    /// units can be sold on that actor's account.
    /// </summary>
    [SavegameSerialized]
    private DeliveredByActors _deliveredByActors = new DeliveredByActors();
    /// <summary>
    /// Saved, so a loaded shop skips Initialize and keeps its saved product list and modifiers.
    /// </summary>
    [SavegameSerialized]
    private bool initialized;
    [SavegameSerialized]
    private int _daysToNextPricesUpdate;
    [SavegameSerialized]
    private bool _isDead;
    /// <summary>
    /// Base demand per product, filled by UpdateDemand; it is not saved, so OnWorldBecameReady
    /// rebuilds it after a load.
    /// </summary>
    private readonly Dictionary<ProductDefinition, int> _demand = new Dictionary<ProductDefinition, int>();
    private readonly Dictionary<ProductDefinition, int> _demandCaps = new Dictionary<ProductDefinition, int>();
    /// <summary>
    /// Per day, the highest demand any actor had for each product.
    /// </summary>
    [SavegameSerialized]
    private readonly ProductInfoCollection _demandFigures = new ProductInfoCollection();
    /// <summary>
    /// Per day, the units of each product sold across all actors.
    /// </summary>
    [SavegameSerialized]
    private readonly ProductInfoCollection _overallSales = new ProductInfoCollection();
    /// <summary>
    /// Units sold per actor; _salesFigures holds the matching money value truncated to int, and
    /// _storageFigures holds the actor's remaining delivered count after each sale.
    /// </summary>
    private Dictionary<IActor, ProductInfoCollection> _sales = new Dictionary<IActor, ProductInfoCollection>();
    private Dictionary<IActor, ProductInfoCollection> _salesFigures = new Dictionary<IActor, ProductInfoCollection>();
    private Dictionary<IActor, ProductInfoCollection> _storageFigures = new Dictionary<IActor, ProductInfoCollection>();
    /// <summary>
    /// Lists keyed by actor id that mirror the three actor-keyed maps; OnSavegameSerialize fills
    /// them and AfterSavegameLoad reads them back.
    /// </summary>
    [SavegameSerialized]
    private List<SavegameProductCollection> _savegameSales = new List<SavegameProductCollection>();
    [SavegameSerialized]
    private List<SavegameProductCollection> _savegameSalesFigures = new List<SavegameProductCollection>();
    [SavegameSerialized]
    private List<SavegameProductCollection> _savegameStorageFigures = new List<SavegameProductCollection>();
    private LazyComponentRef<IProductStorage> _storage;
    public IProductStorage storage => _storage.Get(this);

    public event Action priceModifiersUpdated;
    public event Action demandUpdatedEvent;

    #region PublicMethods
    /// <summary>
    /// Each required product that is present is moved to index 0, so the last one processed ends up
    /// first: with products [A,B,C] and required [C,B], the list becomes [C,A,B] and then [B,C,A].
    /// Required products that are not in the list are not added.
    /// </summary>
    private static void ForceTutorialRequiredProducts(IList<ProductDefinition> products)
    {
      foreach (ProductDefinition tutorialProduct in ManagerBehaviour<TutorialManager>.instance.tutorial.worldData.productsAlwaysSoldByShops)
      {
        int productIndex = products.IndexOf(tutorialProduct);
        if (productIndex >= 0)
        {
          products.RemoveAt(productIndex);
          products.Insert(0, tutorialProduct);
        }
      }
    }

    /// <summary>
    /// Multiplies the market price by one plus the market and shop modifiers, then by the actor's
    /// regional modifier: a price of 10 with a market modifier of 0.1, a shop modifier of 0.2 and
    /// an actor modifier of 1 gives 10 × 1.3 = 13.
    /// </summary>
    public float GetPrice(ProductDefinition product, IActor actor)
    {
      ProductPricingInfo pricingInfo = ManagerBehaviour<GlobalMarket>.instance.GetPricingInfo(product);
      float price = pricingInfo.price * (1f + pricingInfo.modifier + GetShopModifier(product, actor)) * actor.modifiers.GetProductPriceModifier(product, building.region);
      return price;
    }

    /// <summary>
    /// Takes the product's stored modifier, or defaultModifier if it has none, and adds the
    /// difficulty price offset for this actor.
    /// </summary>
    public float GetShopModifier(ProductDefinition product, IActor actor)
    {
      if (!_priceModifiers.TryGetValue(product, out var modifier))
      {
        modifier = defaultModifier;
      }

      modifier +=
        ManagerBehaviour<GameParametersManager>.instance.GetDifficultyParameters(actor).prices;

      return modifier;
    }

    /// <summary>
    /// For each sold product, adds 1 to its entry when ConsumeProduct sold any units that tick; it
    /// does not add the number of units. The optional dictionary lets callers reuse one allocation.
    /// </summary>
    public Dictionary<ProductDefinition, int> ConsumeStoredProducts(Dictionary<ProductDefinition, int> preAlloc = null)
    {
      DictionaryPool<ProductDefinition, int>.GetIfNull(ref preAlloc);
      // consume
      foreach (ProductDefinition product in sold)
      {
        if (ConsumeProduct(product))
        {
          if (!preAlloc.TryGetValue(product, out var soldCount))
          {
            soldCount = 0;
          }

          preAlloc[product] = ++soldCount;
        }
      }

      // check if there is a tracking discrepancy
      foreach (ProductDefinition product in sold)
      {
        int storageCount = storage.Count(product);
        int deliveredAccountingCount = GetDeliveredByActorCount(product, Player.activeActor);
        foreach (AiPlayer aiPlayer in ManagerBehaviour<AiPlayerManager>.instance.aiPlayers)
        {
          deliveredAccountingCount += GetDeliveredByActorCount(product, aiPlayer);
        }
        if (storageCount > deliveredAccountingCount)
        {
          Debug.LogError("Error in " + buildingName + " of " + settlement.settlementName + ". " + string.Format("{0} count {1} != delivered {2}.",
                  product.productName, storageCount,
                  deliveredAccountingCount));
          storage.Pull(product, storageCount - deliveredAccountingCount);
        }
      }

      return preAlloc;
    }

    /// <summary>
    /// A dead shop, or a product with no computed demand, yields 0.
    /// </summary>
    public int GetDemand(ProductDefinition product, IActor actor)
    {
      if (isDead)
      {
        return 0;
      }

      if (!_demand.TryGetValue(product, out int demand))
      {
        return 0;
      }

      // Scales the base demand by the actor's modifier (1 when there is no actor) and the
      // settlement multiplier, then rounds: 10 × 1.2 × 1.5 = 18.
      float modifier = actor != null ? actor.modifiers.GetDemandModifier(product, building.region) : 1;

      return Mathf.RoundToInt(demand * modifier * settlement.GetDemandMultiplier());
    }

    public int GetSoldCount(ProductDefinition product, GameDate fromDate, GameDate toDate)
    {
      return _overallSales.GetProductInfo(product, fromDate, toDate);
    }

    /// <summary>
    /// Counts sales in the window from today minus the period up to today.
    /// </summary>
    public int GetSoldCount(ProductDefinition product, GamePeriod period)
    {
      return _overallSales.GetProductInfo(product, ManagerBehaviour<TimeManager>.instance.today - period, ManagerBehaviour<TimeManager>.instance.today);
    }

    public int GetSoldCount(IActor actor, ProductDefinition product, GamePeriod period)
    {
      return _sales.GetSafe(actor)
        .GetProductInfo(product, ManagerBehaviour<TimeManager>.instance.today - period, ManagerBehaviour<TimeManager>.instance.today);
    }

    /// <summary>
    /// Returns the money value of the actor's sales rather than the unit count.
    /// </summary>
    public int GetSalesFigures(IActor actor, ProductDefinition product, GamePeriod period)
    {
      return _salesFigures.GetSafe(actor)
        .GetProductInfo(product, ManagerBehaviour<TimeManager>.instance.today - period, ManagerBehaviour<TimeManager>.instance.today);
    }
    public int GetSalesFigures(IActor actor, ProductDefinition product, GameDate fromDate, GameDate toDate)
    {
      return _salesFigures.GetSafe(actor)
              .GetProductInfo(product, fromDate, toDate);
    }

    public int GetSoldCount(IActor actor, ProductDefinition product, GameDate fromDate, GameDate toDate)
    {
      return _sales.GetSafe(actor)
        .GetProductInfo(product, fromDate, toDate);
    }

    public List<ProductInfoCollection.SaleInfo> GetSoldCountRanged(IActor actor, ProductDefinition product, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
    {
      return _sales.GetSafe(actor)
              .GetInRange(product, fromDate, toDate, preAlloc);
    }

    public List<ProductInfoCollection.SaleInfo> GetSalesFiguresRanged(IActor actor, ProductDefinition product, GameDate fromDate, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
    {
      return _salesFigures.GetSafe(actor)
              .GetInRange(product, fromDate, toDate, preAlloc);
    }

    public List<ProductInfoCollection.SaleInfo> GetDemandRanged(ProductDefinition product, GameDate fromDate,
            GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
    {
      return _demandFigures.GetInRange(product, fromDate, toDate, preAlloc);
    }

    public List<ProductInfoCollection.SaleInfo> GetStorageRanged(IActor actor, ProductDefinition product, GameDate from, GameDate toDate, List<ProductInfoCollection.SaleInfo> preAlloc = null)
    {
      return _storageFigures.GetSafe(actor)
              .GetInRange(product, from, toDate, preAlloc);
    }

    /// <summary>
    /// Get the count of products for a given product and actor, who sent the products
    /// </summary>
    /// <param name="product">Product to count</param>
    /// <param name="actor">Actor who delivered the products</param>
    /// <returns>Count of delivered products</returns>
    public int GetDeliveredByActorCount(ProductDefinition product, IActor actor)
    {
      GetDeliveredByActor(actor).TryGetValue(product, out int count);
      return count;
    }

    /// <summary>
    /// Gets the overall supply of a stock over a certain period.
    /// </summary>
    /// <param name="product">The product of which the supply has to be known.</param>
    /// <param name="period">The period over which the supply has to be known.</param>
    /// <returns>The amount the demand was met with, but not higher than the demand. 0 to 1.</returns>
    public float GetSupplyOverPeriod(ProductDefinition product, IActor actor, GamePeriod period)
    {
      return Mathf.Clamp01((float)GetSoldCount(product, period) / GetDemand(product, actor));
    }

    /// <summary>
    /// Returns true as soon as soldCount products have each sold at least their current demand over
    /// the period; for example, with soldCount 2 it stops at the second such product.
    /// </summary>
    public bool SuppliedOverPeriod(GamePeriod period, int soldCount, IActor actor)
    {
      int productsSoldWithoutWasting = 0;

      foreach (ProductDefinition product in sold)
      {
        if (GetSoldCount(product, period) >= GetDemand(product, actor))
        {
          if (++productsSoldWithoutWasting >= soldCount)
          {
            return true;
          }
        }
      }

      return false;
    }
    #endregion

    #region Internal
    private void InitializeTimeManagerCallbacks()
    {
      // The handlers are removed before being added, since this method runs from both OnBuilt
      // and OnWorldBecameReady.
      ManagerBehaviour<TimeManager>.instance.onYearEnd -= OnYearEnd;
      ManagerBehaviour<TimeManager>.instance.onYearEnd += OnYearEnd;
      ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
      ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
    }

    /// <summary>
    /// Removes history dated between two years and one year before today, so entries from the last
    /// year are kept.
    /// </summary>
    private void OnYearEnd(GameDate gameDate)
    {
        GameDate fromDate = ManagerBehaviour<TimeManager>.instance.today - GamePeriod.year;
        GameDate toDate = fromDate - GamePeriod.year;
        _overallSales.Remove(toDate, fromDate);
        _demandFigures.Remove(toDate, fromDate);

        foreach (var kvp in _storageFigures)
        {
          kvp.Value.Remove(toDate, fromDate);
        }

        foreach (var kvp in _salesFigures)
        {
          kvp.Value.Remove(toDate, fromDate);
        }

        foreach (var kvp in _sales)
        {
          kvp.Value.Remove(toDate, fromDate);
        }
    }

    private void OnDayEnd(GameDate gameDate)
    {
        // Because of the short-circuit, the countdown only runs down while updatePriceModifiers is
        // true.
        if (updatePriceModifiers && --_daysToNextPricesUpdate <= 0)
        {
          UpdatePriceModifiers();
        }
    }

    /// <summary>
    /// Drops the actor's figures and pulls every unit it delivered but never sold out of storage,
    /// so storage stays equal to the credited deliveries.
    /// </summary>
    private void OnActorDeregistered(IActor actor)
    {
      _sales.Remove(actor);
      _salesFigures.Remove(actor);
      _storageFigures.Remove(actor);

      // Remove the products the actor delivered from the storage
      if (_deliveredByActors.TryGetValue(actor, out var deliverdProducts))
      {
        foreach (var productToCount in deliverdProducts)
        {
          storage.Pull(productToCount.Key, productToCount.Value);
        }
        _deliveredByActors.Remove(actor);
      }
    }

    /// <summary>
    /// Sorts sold ascending by units sold in the last month, then gives each position a modifier
    /// from the settlement's tiers. Tiers [{productCount 3, modifier 0.2}, {productCount 3,
    /// modifier 0.1}] give indices 0–2 a modifier of 0.2, indices 3–5 a modifier of 0.1, and any
    /// later index 0.
    /// </summary>
    private void UpdatePriceModifiers()
    {
      sold.Sort((x, y) => GetSoldCount(x, GamePeriod.month) - GetSoldCount(y, GamePeriod.month));
      // show notification that price modifiers changed
      if (_priceModifiers.Count > 0)
      {
        ManagerBehaviour<NotificationManager>.instance.AddNotification(
                mostDemandedProductChangedNotification,
                building);
        _priceModifiers.Clear();
      }
      ShopPriceModifier[] shopPriceModifiers = settlement.config.shops.priceModifiers;
      for (int i = 0; i < sold.Count; i++)
      {
        ProductDefinition product = sold[i];
        float priceModifier = 0f;
        if (shopPriceModifiers == null || shopPriceModifiers.Length == 0)
        {
          priceModifier = defaultModifier;
        }
        else
        {
          // currentIndex is the running end of each tier; the first tier whose end exceeds i
          // supplies the modifier.
          int currentIndex = 0;
          foreach (ShopPriceModifier shopPriceModifier in shopPriceModifiers)
          {
            currentIndex += shopPriceModifier.productCount;
            if (i < currentIndex)
            {
              priceModifier = shopPriceModifier.priceModifier;
              break;
            }
          }
        }
        _priceModifiers[product] = priceModifier;
      }
      // Random.Next excludes its upper bound, hence the +1; the world's deterministic random is
      // used.
      _daysToNextPricesUpdate = ManagerBehaviour<World>.instance.deterministicRandom.Next(minDaysBetweenPriceUpdates, maxDaysBetweenPriceUpdates + 1);
      priceModifiersUpdated?.Invoke();
    }

    /// <summary>
    /// Tries to get the cached demand cap for a product or generates it if it doesn't exist yet.
    /// </summary>
    /// <param name="product">The product in question</param>
    /// <returns>The demand cap</returns>
    private int GetProductDemandCap(ProductDefinition product)
    {
      if (!_demandCaps.TryGetValue(product, out int cap))
      {
        ProductCategoryModifierInfo[] modifierInfos = GameData.instance.GetAssetsRO(typeof(ProductCategoryModifierInfo)).OfType<ProductCategoryModifierInfo>().ToArray();
        ProductCategoryModifierInfo categoryInfo = modifierInfos.FirstOrDefault(i => i.HasProduct(product));

        if (categoryInfo)
        {
          RangedInt demandCap = categoryInfo.GetDemandCap(product);
          int seed = building.tile + product.name.GetHashCode();
          cap = demandCap.min + Mathf.Abs(seed % (demandCap.max - demandCap.min + 1));
        }
        else
        {
          Debug.LogError("No demand cap defined for product: " + product.name);
          cap = Int32.MaxValue;
        }
      }
      return cap;
    }

    /// <summary>
    /// Uses only the first recipe found and reports how many units of this product its result
    /// yields; fails if there is no recipe or the product is not among its results.
    /// </summary>
    private bool TryGetProductRecipe(ProductDefinition product,
      out Recipe recipe, out int amount)
    {
      amount = 0;
      recipe = RecipeDatabase.instance.GetRecipes(product).FirstOrDefault();
      if (!recipe)
      {
        return false;
      }

      foreach (Product result in recipe.result.entries)
      {
        if (result.definition == product)
        {
          amount = result.amount;
          return true;
        }
      }

      return false;
    }

    #endregion

    #region MonoBehaviour
    /// <summary>
    /// Every frame, asks logistics for all sold products and offers nothing to throw away; the
    /// pooled lists are returned afterwards.
    /// </summary>
    private void Update()
    {
      var toRequest = ListPool<ProductDefinition>.Get();
      var toThrow = ListPool<ProductDefinition>.Get();
      toRequest.AddRange(sold);
      logistics.UpdateLogistics(toRequest, toThrow);
      ListPool<ProductDefinition>.Return(toRequest);
      ListPool<ProductDefinition>.Return(toThrow);
    }

    /// <summary>
    /// Credits deliveries through OnPut; OnDestroy unsubscribes, and guards the managers against
    /// being gone at teardown.
    /// </summary>
    private void Start()
    {
      storage.onPut += OnPut;
    }

    private void OnDestroy()
    {
      storage.onPut -= OnPut;
      if (ManagerBehaviour<TimeManager>.instance != null)
      {
        ManagerBehaviour<TimeManager>.instance.onYearEnd -= OnYearEnd;
        ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
      }
      if (ManagerBehaviour<ActorManager>.instance != null)
      {
        ManagerBehaviour<ActorManager>.instance.actorDeregistered -= OnActorDeregistered;
      }
    }
    #endregion

    /// <summary>
    /// The permit owner of the settlement's region is served first at its full demand. Each other
    /// actor then gets its own demand minus what has already been consumed: if the player's demand
    /// is 10 and it sells 6, an AI with demand 10 can sell 4.
    /// </summary>
    private bool ConsumeProduct(ProductDefinition product)
    {
      int consumed = 0;
      int demanded;

      // Consume on player's account
      IActor playerActor = ManagerBehaviour<PermitManager>.instance.GetPermitOwner(settlement.region);
      if (playerActor != null)
      {
        int demand = GetDemand(product, playerActor);
        consumed += ConsumeProduct(product, playerActor, demand);
      }

      // Loop through all AI players.
      foreach (IActor aiActor in ManagerBehaviour<ActorManager>.instance.actors)
      {
        if (aiActor != playerActor)
        {
          int demand = GetDemand(product, aiActor);
          // subtract all deliveries until now
          demand = Mathf.Max(demand - consumed, 0);
          if (demand == 0)
          {
            // avoid calling getters, because total deliveries of all actors must not surpass the demand.
            break;
          }
          int playerConsumed = ConsumeProduct(product, aiActor, demand);
          consumed += playerConsumed;
        }
      }
      // Records the highest demand among all actors, which is used for the demand history.
      demanded = 0;
      foreach (IActor actor in ManagerBehaviour<ActorManager>.instance.actors)
      {
        // in theory, this should result in the same as consumed, except for when there is no one who wants any products
        demanded = Mathf.Max(demanded, GetDemand(product, actor));
      }

      _overallSales.Add(product, consumed, ManagerBehaviour<TimeManager>.instance.today);
      _demandFigures.Add(product, demanded, ManagerBehaviour<TimeManager>.instance.today);

      return consumed > 0;
    }

    /// <summary>
    /// Sells the smallest of stock, demand and this actor's credited deliveries: with 8 in storage,
    /// a demand of 5 and 3 delivered, it sells 3. Money goes from State.instance to the actor, and
    /// the sale is dispatched as a game action.
    /// </summary>
    private int ConsumeProduct(ProductDefinition product, IActor actor, int demand)
    {
      var deliveredByActor = GetDeliveredByActor(actor);
      deliveredByActor.TryGetValue(product, out var delivered);
      int amount = Mathf.Min(storage.Count(product), Mathf.Min(demand, delivered));

      if (amount == 0)
      {
        return 0;
      }

      storage.Pull(product, amount);

      // The actor acquires the money made by selling the products
      float value = amount * GetPrice(product, actor);

      // Add to sales figures
      _salesFigures.GetSafe(actor).Add(product, (int)value, ManagerBehaviour<TimeManager>.instance.today);
      _sales.GetSafe(actor).Add(product, amount, ManagerBehaviour<TimeManager>.instance.today);

      if (amount > 0)
      {
        // Lowers the actor's credit by the units sold, so those units cannot be sold again on its
        // account.
        deliveredByActor[product] = Mathf.Max(0, delivered - amount);
        ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(State.instance.money, actor.money, value,
          ManagerBehaviour<MoneyManager>.instance.productTradeCategory, transform.position);
        ProductSoldGameAction gameAction = new ProductSoldGameAction(this, product, actor, amount);
        ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(
          new GameActionPerformedEvent(gameAction, actor));
        // Compares money objects to decide whether this actor sells for the active player.
        if (actor.money == Player.activeActor.money)
        {
          ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(
            new PlayersProductSoldByShopEvent(product, value));
        }
      }

      // Reached only when something sold; records the actor's remaining credited units.
      _storageFigures.GetSafe(actor).Add(product, deliveredByActor.GetSafe(product, 0), ManagerBehaviour<TimeManager>.instance.today);
      return amount;
    }

    /// <summary>
    /// Puts made by State.instance are credited to the active player.
    /// </summary>
    private IActor GetSenderActor(IActor actor)
    {
      if (actor == State.instance)
      {
        return Player.activeActor;
      }

      return actor;
    }

    private Dictionary<ProductDefinition, int> GetDeliveredByActor(IActor actor)
    {
      return _deliveredByActors.GetSafe(actor);
    }

    #region IBuilder
    /// <summary>
    /// How much to accept automatically equals the actor's demand.
    /// </summary>
    public int GetAutoMaxAccepted(ProductDefinition product, IActor actor) => GetDemand(product, actor);

    /// <summary>
    /// Both this and OnWorldBecameReady call Initialize, which its flag keeps to one run.
    /// </summary>
    public void OnBuilt(Building building)
    {
      Initialize();
      InitializeTimeManagerCallbacks();
    }
    #endregion

    #region LifetimeState

    public bool isDead => _isDead;

    /// <summary>
    /// After this, GetDemand returns 0 because isDead is set, pending transport requests and manual
    /// destinations are cleared, and the product list and storage are emptied.
    /// </summary>
    public void Kill()
    {
      _isDead = true;

      transport?.CancelAllRequests();

      var destinations = GetComponent<ManualDestinationManager>();
      if (destinations != null)
      {
        destinations.ClearAllSlots();
      }

      sold.Clear();
      _storage.Clear();
    }

    public void Resurrect() => throw new NotSupportedException();

    /// <summary>
    /// On a load, Initialize returns early, so UpdateDemand is called here to rebuild the unsaved
    /// demand table.
    /// </summary>
    public void OnWorldBecameReady(bool isLoadedFromSavegame)
    {
      Initialize();
      InitializeTimeManagerCallbacks();
      if (isLoadedFromSavegame)
      {
        UpdateDemand();
      }
      ManagerBehaviour<ActorManager>.instance.actorDeregistered += OnActorDeregistered;
    }

    #endregion

    #region PublicMethods

    /// <summary>
    /// Adds the put amount to the sender's credit for that product, starting from 0 when there is
    /// no earlier entry.
    /// </summary>
    public void OnPut(ProductDefinition productDefinition, int amount, IActor putter)
    {
      IActor senderActor = GetSenderActor(putter);
      var deliveredByActor = GetDeliveredByActor(senderActor);
      if (!deliveredByActor.TryGetValue(productDefinition, out int oldCount))
      {
        oldCount = 0;
      }
      deliveredByActor[productDefinition] = oldCount + amount;
    }

    /// <summary>
    /// sold must be set before UpdateDemand and UpdatePriceModifiers, since both iterate it.
    /// </summary>
    public void Initialize()
    {
      if (initialized)
      {
        return;
      }

      List<ProductDefinition> valid = GetValidProducts(settlement, new List<ProductDefinition>());
      // limit products to max.
      sold = valid.Take(maxProducts).ToList();
      UpdateDemand();
      UpdatePriceModifiers();
      initialized = true;
    }

    /// <summary>
    /// Collects the products with any sold tag, shuffles them with a seed from the region centre so
    /// the same settlement gets the same order, and in the tutorial moves required products to the
    /// front so that Take(maxProducts) keeps them.
    /// </summary>
    public List<ProductDefinition> GetValidProducts(SettlementBase settlement,
      List<ProductDefinition> valid = null)
    {
      ListPool.GetIfNull(ref valid);

      // check all possible products
      foreach (UnityEngine.Object obj in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
      {
        var definition = (ProductDefinition)obj;
        if (definition.HasAnyTag(soldTags))
        {
          valid.Add(definition);
        }
      }
      // shuffle products
      valid.Shuffle(new Random(settlement.region.center));
      if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
      {
        ForceTutorialRequiredProducts(valid);
      }
      return valid;
    }

    /// <summary>
    /// Evaluates the first formula in the category for each sold product that has a recipe, using
    /// population, consume interval, recipe tier value, production time and output amount. Products
    /// without a recipe get no entry, so their demand stays 0.
    /// </summary>
    public void UpdateDemand()
    {
      if (!demandFormulaCategory)
      {
        Debug.LogError("No formula category set in shop prefab '" + building.prefab.buildingName + "'.");
        return;
      }

      ReadOnlyList<UnityEngine.Object> objs = GameData.instance.GetAssetsRO(demandFormulaCategory);
      if (!objs || objs.count == 0)
      {
        Debug.LogError("No formula found in GDB with category '" + demandFormulaCategory.name + "'.");
        return;
      }

      var formula = (Formula)objs[0];
      var arguments = new ShopFormulaArguments()
      {
        consumeInterval = settlement.config.growth.consumeProductsInterval,
        difficulty = 1.0f,
        population = settlement.population,
        shopModifier = demandModifier,
      };
      foreach (ProductDefinition product in sold)
      {
        if (TryGetProductRecipe(product, out Recipe recipe, out int amount))
        {
          arguments.producedAmount = amount;
          arguments.tierValue = settlement.config.shops.demandTierModifiers[recipe.tier];
          arguments.timeToProduce = recipe.gameDays;
          float demand = (float)formula.Evaluate<ShopFormulaArguments>(arguments);
          // we do not want to have a zero demand
          demand = Mathf.Max(demand * product.demandModifier, 1);
          _demand[product] = Mathf.Min(Mathf.RoundToInt(demand), GetProductDemandCap(product));
        }
      }
      demandUpdatedEvent?.Invoke();
    }
    #endregion
    #region SerializedSubclasses

    /// <summary>
    /// Pairs an actor id with one of its history collections so that it can be saved.
    /// </summary>
    [SavegameSpecialSerialized]
    public class SavegameProductCollection
    {
      [SavegameSerialized]
      public int actorID;
      [SavegameSerialized]
      public ProductInfoCollection collection;

      public SavegameProductCollection() { }

      public SavegameProductCollection(int id, ProductInfoCollection productCollection)
      {
        actorID = id;
        collection = productCollection;
      }
    }

    [SavegameSpecialSerialized]
    public class DeliveredByActors : SavegameDictionary<IActor, Dictionary<ProductDefinition, int>>
    {
      protected override void SerializeKeyValue(BinaryWriter writer,
              KeyValuePair<IActor, Dictionary<ProductDefinition, int>> kvp)
      {
        writer.Write(kvp.Key.id);
        writer.Write(kvp.Value.Count);
        foreach (var productInfo in kvp.Value)
        {
          writer.Write(productInfo.Key.name);
          writer.Write(productInfo.Value);
        }
      }

      protected override bool DeserializeKeyValue(BinaryReader reader,
              out KeyValuePair<IActor, Dictionary<ProductDefinition, int>> kvp)
      {
        IActor actor = ManagerBehaviour<ActorManager>.instance.GetActor(reader.ReadInt32());
        int count = reader.ReadInt32();

        var deliveredProducts = new Dictionary<ProductDefinition, int>(count);

        for (int i = 0; i < count; i++)
        {
          GameData.instance.TryGetAsset<ProductDefinition>(reader, out var product);
          int productCount = reader.ReadInt32();
          if (product)
          {
            deliveredProducts.Add(product, productCount);
          }
        }

        kvp = new KeyValuePair<IActor, Dictionary<ProductDefinition, int>>(actor, deliveredProducts);
        return actor != null;
      }
    }

    [SavegameSpecialSerialized]
    public class PriceModifiers : SavegameDictionary<ProductDefinition, float>
    {
      protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<ProductDefinition, float> kvp)
      {
        writer.Write(kvp.Key.name);
        writer.Write(kvp.Value);
      }

      protected override bool DeserializeKeyValue(BinaryReader reader,
              out KeyValuePair<ProductDefinition, float> kvp)
      {
        GameData.instance.TryGetAsset<ProductDefinition>(reader, out var product);
        kvp = new KeyValuePair<ProductDefinition, float>(product, reader.ReadSingle());
        return product != null;
      }
    }
    #endregion
    /// <summary>
    /// Clears the map, lets each collection finish its own load, then adds it under the actor that
    /// its id resolves to.
    /// </summary>
    private void LoadSavegameProductCollections(Dictionary<IActor, ProductInfoCollection> map,
            List<SavegameProductCollection> save)
    {
      map.Clear();
      foreach (SavegameProductCollection productCollection in save)
      {
        productCollection.collection.AfterSavegameLoad();

        map.Add(ManagerBehaviour<ActorManager>.instance.GetActor(productCollection.actorID), productCollection.collection);
      }
    }

    #region Savegame
    /// <summary>
    /// Converts the actor-keyed maps to id-keyed lists just before saving.
    /// </summary>
    public void OnSavegameSerialize()
    {
      _savegameSales = _sales.Select(kvp => new SavegameProductCollection(kvp.Key.id, kvp.Value)).ToList();
      _savegameSalesFigures = _salesFigures.Select(kvp => new SavegameProductCollection(kvp.Key.id, kvp.Value)).ToList();
      _savegameStorageFigures = _storageFigures.Select(kvp => new SavegameProductCollection(kvp.Key.id, kvp.Value)).ToList();
    }

    /// <summary>
    /// Restores the shared histories first, then rebuilds the three per-actor maps from their saved
    /// lists.
    /// </summary>
    public void AfterSavegameLoad()
    {
      _overallSales.AfterSavegameLoad();
      _demandFigures.AfterSavegameLoad();
      LoadSavegameProductCollections(_sales, _savegameSales);
      LoadSavegameProductCollections(_salesFigures, _savegameSalesFigures);
      LoadSavegameProductCollections(_storageFigures, _savegameStorageFigures);
    }
    #endregion
  }
}
