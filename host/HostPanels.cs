// The contents of the building panel's tabs that content files name (ModLoader's assets, made before the content folder
// is read), as the base game's prefabs would hold them: the efficiency tab, the recipe tab, the depots tab with a button for each depot
// a warehouse can build, the region tab of a town hall and the town's advancement tab with its contracts, the contracts
// tabs of the headquarters and of a town hall; and the rows of the destinations tab, one for each of its slots. Each view reads the panel's building through a data binding of
// its own object, as a tab's prefab does. Once the content folder is read: the category of the warehouses' depots, the
// region tab's permit, the town hall's advancement tab and the sales budget's entries.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProjectAutomata;
using UI;
using UI.DataBindings;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host {
  public static partial class HostPanels {
    /// <summary>The category of the depots that a warehouse builds beside it (its MultiModuleOwner's), among the logistics buildings.</summary>
    public static IEnumerable<Object> Assets() {
      var depots = ScriptableObject.CreateInstance<BuildingCategory>();
      depots.name = depots.categoryName = "Depots";
      depots.categoryGroupName = "buildingCategories";
      return new Object[] { depots };
    }

    /// <summary>The tabs' contents, kept inactive as a panel wakes the tab it shows.</summary>
    public static IEnumerable<Object> PanelContents() {
      GameObject efficiency = Content("EfficiencyPanel");
      efficiency.AddComponent<BuildingPanelModuleViewModel>();
      Leaf(Bind<BuildingPanelModuleViewModel>(efficiency), "building", efficiency.AddComponent<BuildingEfficiencyViewModel>(), "building");
      // Its levels, a row each whose click sets the building's efficiency, and its help.
      DataBinding levels = Bind<BuildingEfficiencyViewModel>(efficiency);
      GameObject level = List(efficiency.transform, "Values", levels, "values");
      Click(level, level.GetComponent<DataBindingListElement>(), "Select");
      AddButton(efficiency.transform, "ShowHelp", efficiency.GetComponent<BuildingEfficiencyViewModel>().ShowHelp);

      // The recipe tab: what the building makes, and its button that adds a module (a farm's field), wired as the
      // prefab wires it.
      GameObject recipe = Content("RecipePanel");
      var recipeView = recipe.AddComponent<RecipeUserUIView>();
      AddButton(recipe.transform, "AddModule", recipeView.AddModule);
      HostScenes.RecipeTabProduct(recipe);
      RecipeList(recipe);

      // The depots tab: a button for each depot, whose click starts building it.
      GameObject depots = Content("DepotsPanel");
      depots.AddComponent<MultiModuleOwnerButtonsViewModel>();
      GameObject depot = List(depots.transform, "Buttons", Bind<MultiModuleOwnerButtonsViewModel>(depots), "modulePrefabs");
      Click(depot, depot.GetComponent<DataBindingListElement>(), "Build");

      // The region tab: the region's deposits (a click looks at the next site of one), its permit's auction (the auction
      // panel while one runs), the offer for a competitor's region (not while the region's cooldown runs) and the
      // scenario editor's grant, each button shown while the tab offers it.
      GameObject region = Content("RegionPanel");
      RegionTabViewModel regionTab = region.AddComponent<RegionTabViewModel>();
      DataBinding regionBinding = Bind<RegionTabViewModel>(region);
      GameObject resource = List(region.transform, "Resources", regionBinding, "availableResources");
      Click(resource, regionBinding, "LookAtResource", resource.GetComponent<DataBindingListElement>());
      Shown<RegionTabViewModel>(regionBinding, "startAuctionUiVisible", AddButton(region.transform, "AuctionPermit", regionTab.AuctionPermit).gameObject);
      Shown<RegionTabViewModel>(regionBinding, "permitAlreadyAuctionedUiVisible", AddButton(region.transform, "OpenAuction", regionTab.OpenAuction).gameObject);
      GameObject purchase = HostIndustry.Child<RectTransform>("Purchase", region.transform).gameObject;
      Shown<RegionTabViewModel>(regionBinding, "purchasePermitUiVisible", purchase);
      Shown<RegionTabViewModel>(regionBinding, "purchasePermitCooldownUiVisible", AddButton(purchase.transform, "MakePermitPurchaseOffer", regionTab.MakePermitPurchaseOffer).gameObject)
        .switchEnableDisable = true;
      Shown<RegionTabViewModel>(regionBinding, "scenarioEditCanAcquirePermit", AddButton(region.transform, "GivePermitToActivePlayer", regionTab.GivePermitToActivePlayer).gameObject);

      // The advancement tab: its contracts (a click shows one; each paid off with its button), the shops the town may
      // build next (a click picks one), and its buttons that hide the contract shown and cancel the advancement.
      GameObject advancement = Content("AdvancementPanel");
      advancement.AddComponent<SettlementAdvancementUIView>();
      DataBinding advancing = Bind<SettlementAdvancementUIView>(advancement);
      GameObject contract = List(advancement.transform, "Contracts", advancing, "contracts");
      Click(contract, advancing, "ShowContract", contract.GetComponent<DataBindingListElement>());
      ClickChild(contract.transform, "PayOutContract", contract.GetComponent<DataBindingListElement>(), "PayOutContract");
      GameObject shop = List(advancement.transform, "Shops", advancing, "possibleShops");
      Click(shop, shop.GetComponent<DataBindingListElement>(), "SelectShop");
      foreach (string method in new[] { "HideContract", "CancelAdvancement" })
        ClickChild(advancement.transform, method, advancing, method);

      // The contracts tabs: the headquarters' (the player's delivery contracts, and the advancements of the player's towns
      // with their contracts; a contract's click opens its building's panel on the contract's tab) and a town hall's (the
      // town's contract on offer).
      GameObject contracts = Content("ContractsPanel");
      contracts.AddComponent<PlayerContractsUIView>();
      GameObject delivery = List(contracts.transform, "Contracts", Bind<PlayerContractsUIView>(contracts), "contracts");
      Click(delivery, delivery.GetComponent<DataBindingListElement>(), "OpenBuildingPanelOnClick");
      GameObject advancements = HostIndustry.Child<HQAdvancementUIView>("Advancements", contracts.transform).gameObject;
      GameObject town = List(advancements.transform, "Towns", Bind<HQAdvancementUIView>(advancements), "advancementViews");
      ClickChild(town.transform, "ToggleMaximized", town.GetComponent<DataBindingListElement>(), "ToggleMaximized");
      GameObject townContract = List(town.transform, "Contracts", town.GetComponent<DataBindingListElement>(), "contractViews");
      Click(townContract, townContract.GetComponent<DataBindingListElement>(), "OpenBuildingPanelOnClick");
      ClickChild(townContract.transform, "PayOutContract", townContract.GetComponent<DataBindingListElement>(), "PayOutContract");
      // A town hall's: the town's contract, and its buttons that accept or reject it while it is on offer (not yet active).
      GameObject offer = Content("TownContractsPanel");
      SettlementContractsUIView townContracts = offer.AddComponent<SettlementContractsUIView>();
      GameObject answer = HostIndustry.Child<RectTransform>("Offer", offer.transform).gameObject;
      // (The town's contract manager, a component of the town's object, which a leaf hands a root of its own: the town's
      // member "contracts" shares its name with its actor base's.)
      var townObject = HostIndustry.Child<DataBindingGameObjectRoot>("Town", offer.transform);
      Leaf(Node(Bind<SettlementContractsUIView>(offer), "settlement"), "gameObject", townObject, "context");
      var manager = townObject.gameObject.AddComponent<DataBindingGameObjectComponentRoot>();
      manager.root = townObject;
      manager.componentType = SerializableType.Get(typeof(SettlementContractManager));
      DataBinding offered = Node(manager, "currentContract");
      DataBindingToggleLeaf onOffer = Shown<DeliveryContract>(offered, "active", answer);
      onOffer.switchEnableDisable = onOffer.valueOnNull = true;
      AddButton(answer.transform, "AcceptContract", townContracts.AcceptContract);
      AddButton(answer.transform, "RejectContract", townContracts.RejectContract);

      // The destinations tab's slots, a row each: the product picked for it and the depots it may be sent from (a click
      // picks one), with its buttons.
      var destinations = Resources.Load<GameObject>("HostPrefabs/DestinationsPanel");
      // The tab's data binding is the one HostIndustry gave it for the destinations list's filter.
      DataBinding tab = destinations.GetComponent<DataBindingGameObjectComponentRoot>();
      GameObject row = List(destinations.transform, "Slots", tab, "slots");
      ManualDestinationSlotViewModel slot = row.AddComponent<ManualDestinationSlotViewModel>();
      Leaf(row.GetComponent<DataBindingListElement>(), null, slot, "slot");
      Leaf(tab, "destinationsManager", slot, "destinationsManager");
      Leaf(row.GetComponent<DataBindingListElement>(), null, row.AddComponent<ShowTransportLineOnHover>(), "destinationSlot");
      DataBinding slotView = Bind<ManualDestinationSlotViewModel>(row);
      GameObject source = List(row.transform, "Sources", slotView, "sources");
      Click(source, slotView, "SetSourcePrefab", source.GetComponent<DataBindingListElement>(), "sourcePrefab");
      foreach (string method in new[] { "Clear", "LookAtDestination", "ToggleTemplatePause", "ToggleFillVehicles", "ToggleAutoMaxAmount" })
        ClickChild(row.transform, method, slotView, method);
      // Its button that pops up the list to pick its destination from, its product picked from those the building sends
      // (a click each), the most the destination takes and the least kept at the building, stepped by one with their
      // buttons or typed in their fields.
      ClickChild(row.transform, "BeginDestinationSelection", tab, "BeginDestinationSelection", row.GetComponent<DataBindingListElement>());
      GameObject outgoing = List(row.transform, "Products", slotView, "outgoingProducts");
      Click(outgoing, slotView, "SetProduct", outgoing.GetComponent<DataBindingListElement>());
      var one = row.AddComponent<UI.DataBindings.Variables.DataBindingIntVariable>();
      one.value = 1;
      foreach (string step in new[] { "IncrementMaxAmount", "DecrementMaxAmount", "IncrementMinAmount", "DecrementMinAmount" })
        ClickChild(row.transform, step, slotView, step, one, "value");
      UnityEditor.Events.UnityEventTools.AddPersistentListener(HostIndustry.Child<TMPro.TMP_InputField>("MaxAmount", row.transform).onEndEdit, slot.SetMaxAmount);
      UnityEditor.Events.UnityEventTools.AddPersistentListener(HostIndustry.Child<TMPro.TMP_InputField>("MinAmount", row.transform).onEndEdit, slot.SetMinAmount);
      return new Object[] { efficiency, recipe, depots, region, advancement, contracts, Resources.Load<GameObject>("HostPrefabs/TownContractsPanel") }
        .Concat(TradeTabs());
    }

    /// <summary>
    /// The recipe tab's recipes (UIRecipeListBinding, which a data binding hands the tab's building): a row each, whose
    /// click sets the building's recipe, asking first in its popup while the building stores goods; and the recipe set,
    /// with a button for each ingredient that opens it in the recipe book.
    /// </summary>
    private static void RecipeList(GameObject tab) {
      DataBinding building = Bind<RecipeUserUIView>(tab);
      UIRecipeListBinding recipes = HostIndustry.Child<UIRecipeListBinding>("Recipes", tab.transform);
      Leaf(building, "building", recipes, "building");
      recipes.recipeViewHelper = HostIndustry.Child<RecipeUIViewHelper>("Recipe", recipes.transform);
      Leaf(building, "building", recipes.recipeViewHelper, "building");
      DataBinding recipe = Bind<RecipeUIViewHelper>(recipes.recipeViewHelper.gameObject);
      foreach (string ingredient in new[] { "ingredient1", "ingredient2", "ingredient3" })
        ClickChild(recipe.transform, ingredient, recipe, "OpenRecipeBook", recipe, ingredient);
      recipes.setRecipePopup = HostIndustry.Child<RectTransform>("SetRecipePopup", recipes.transform).gameObject;
      recipes.setRecipePopup.SetActive(false);
      AddButton(recipes.setRecipePopup.transform, "SetRecipeFromPopup", recipes.SetRecipeFromPopup);
      DataBinding list = Bind<UIRecipeListBinding>(recipes.gameObject);
      GameObject entry = List(recipes.transform, "Entries", list, "recipes");
      Click(entry, list, "SetRecipe", entry.GetComponent<DataBindingListElement>(), "recipe");
    }

    /// <summary>Completes the content folder's objects that the tabs and budget screens need with what their models don't set.</summary>
    public static void Complete(List<Object> loaded) {
      GameData data = GameData.instance;
      data.GetAsset<BuildingCategory>("Depots").parentCategory = data.GetAsset<BuildingCategory>("Logistics");
      foreach (BuildingPanelModule module in loaded.OfType<BuildingPanelModule>()) {
        RegionTabViewModel region = module.GetComponent<RegionTabViewModel>();
        if (region) region.fullPermit = data.GetAsset<PermitType>("FullPermit");
      }
      // The town hall shows its town's advancement while the player's town advances.
      BuildingPanelModule advancement = loaded.OfType<BuildingPanelModule>().Single(m => m.GetComponent<SettlementAdvancementUIView>());
      foreach (TownCenter town in loaded.OfType<Building>().Select(b => b.GetComponent<TownCenter>()).Where(t => t)) {
        town.advancementModule = advancement;
        town.contractsModule = loaded.OfType<BuildingPanelModule>().Single(m => m.GetComponent<SettlementContractsUIView>());
      }
      foreach (Headquarters hq in loaded.OfType<Building>().Select(b => b.GetComponent<Headquarters>()).Where(h => h))
        hq.contractsModule = loaded.OfType<BuildingPanelModule>().Single(m => m.GetComponent<PlayerContractsUIView>());
      CompleteTradeTabs(loaded);
      // The product and sales budget screens' figures: what the towns' shops sold, the demand and what they had in stock.
      SalesEntry("Sales", BudgetEntryType.SALES, Color.green);
      SalesEntry("Demand", BudgetEntryType.DEMAND, Color.red);
      SalesEntry("Supply", BudgetEntryType.SUPPLY, Color.blue);
    }

    private static void SalesEntry(string name, BudgetEntryType type, Color color) {
      var entry = ScriptableObject.CreateInstance<TotalSalesEntryInfo>();
      entry.name = "SalesBudget" + name;
      entry.entryName = name;
      entry.entryType = type;
      entry.color = color;
      HostContent.Register(entry);
    }

    /// <summary>A prefab of the panels, kept inactive until the game instantiates it.</summary>
    internal static GameObject Content(string name) {
      var go = new GameObject(name, typeof(RectTransform));
      go.SetActive(false);
      Resources.Add("HostPrefabs/" + name, go);
      return go;
    }

    /// <summary>A toggle leaf on the binding's object that shows the target while the bound bool member of T is true.</summary>
    internal static DataBindingToggleLeaf Shown<T>(DataBinding binding, string member, GameObject target) {
      var leaf = binding.gameObject.AddComponent<DataBindingToggleLeaf>();
      leaf.dataBinding = binding;
      leaf.targetField = Member(typeof(T), member);
      leaf.enableDisableTarget = target;
      return leaf;
    }

    /// <summary>
    /// A button under the parent whose click calls the action: a method of an engine object as the prefab wires it (so a
    /// copy calls its own), else as the scene's code adds it.
    /// </summary>
    internal static UnityEngine.UI.Button AddButton(Transform parent, string name, UnityEngine.Events.UnityAction action) {
      var button = HostIndustry.Child<UnityEngine.UI.Button>(name, parent);
      if (action.Target is Object) UnityEditor.Events.UnityEventTools.AddPersistentListener(button.onClick, action);
      else button.onClick.AddListener(action);
      return button;
    }

    /// <summary>A button under the parent whose click calls the method of what the target binding holds, as Click binds it.</summary>
    internal static GameObject ClickChild(Transform parent, string name, DataBinding target, string method, DataBinding argument = null, string member = null, System.Type parameter = null) =>
      Click(HostIndustry.Child<RectTransform>(name, parent).gameObject, target, method, argument, member, parameter);

    /// <summary>The pointer's entering and leaving the object each call the method of what the binding holds (a hover's toggle).</summary>
    internal static void Hover(GameObject go, DataBinding target, string method) {
      DataBindingInvoker invoker = Invoker(go, target, method, null);
      var hover = go.AddComponent<MouseEnterExitEventTrigger>();
      UnityEditor.Events.UnityEventTools.AddPersistentListener(hover.onEnter, invoker.Invoke);
      UnityEditor.Events.UnityEventTools.AddPersistentListener(hover.onExit, invoker.Invoke);
    }

    /// <summary>
    /// The object's click (its button's) calls the method of what the target binding holds, with the member of what the
    /// argument binding holds (what it holds if no member is named; no argument if none), through a data binding invoker.
    /// Of a method with overloads, the one that takes the parameter type given.
    /// </summary>
    internal static GameObject Click(GameObject go, DataBinding target, string method, DataBinding argument = null, string member = null, System.Type parameter = null) {
      DataBindingInvoker invoker = Invoker(go, target, method, parameter, argument == null ? new (DataBinding, string)[0] : new[] { (argument, member) });
      UnityEditor.Events.UnityEventTools.AddPersistentListener(go.AddComponent<UnityEngine.UI.Button>().onClick, invoker.Invoke);
      return go;
    }

    /// <summary>
    /// A data binding invoker on the object, which a click, a hover or a drag calls: it calls the method of what the target
    /// binding holds (of a method with overloads, the one that takes the parameter type given) with an argument for each
    /// binding given, the member of what it holds (what it holds if no member is named).
    /// </summary>
    internal static DataBindingInvoker Invoker(GameObject go, DataBinding target, string method, System.Type parameter, params (DataBinding binding, string member)[] arguments) {
      var invoker = go.AddComponent<DataBindingInvoker>();
      invoker.targetBinding = target;
      System.Type type = target.targetType.type;
      invoker.targetMethod = SerializableMethodInfo.Get(parameter == null ? type.GetMethod(method) : type.GetMethod(method, new[] { parameter }));
      invoker.argumentLeaves = arguments.Select(a => new DataBindingInvoker.ArgumentLeaf {
        binding = a.binding, isDirectBinding = a.member == null, fieldProperty = a.member == null ? null : Member(a.binding.targetType.type, a.member)
      }).ToArray();
      return invoker;
    }

    /// <summary>The object's data binding root, bound to its own component T, as the leaves under it read it.</summary>
    internal static DataBinding Bind<T>(GameObject go) where T : Component {
      var root = go.AddComponent<DataBindingGameObjectRoot>();
      root.context = go;
      var binding = go.AddComponent<DataBindingGameObjectComponentRoot>();
      binding.root = root;
      binding.componentType = SerializableType.Get(typeof(T));
      return binding;
    }

    /// <summary>A binding, on the parent binding's object, of a member of what the parent binding holds.</summary>
    internal static DataBinding Node(DataBinding parent, string member) {
      var node = parent.gameObject.AddComponent<DataBindingNode>();
      node.parentBinding = parent;
      node.bindingField = Member(parent.targetType.type, member);
      return node;
    }

    /// <summary>A leaf that writes a member of what the binding holds (the bound object itself if none) into a member of the target.</summary>
    internal static void Leaf(DataBinding binding, string from, Object target, string to) {
      var leaf = ((Component)target).gameObject.AddComponent<DataBindingGenericLeaf>();
      leaf.dataBinding = binding;
      leaf.isDirectBinding = from == null;
      if (from != null) leaf.targetField = Member(binding.targetType.type, from);
      leaf.genericTargetObject = target;
      leaf.genericTargetField = Member(target.GetType(), to);
    }

    /// <summary>
    /// A list of the binding's collection member under the parent: a view made from the returned element for each item,
    /// which the element's list binding holds.
    /// </summary>
    internal static GameObject List(Transform parent, string name, DataBinding binding, string member) {
      var leaf = HostIndustry.Child<DataBindingListLeaf>(name, parent);
      leaf.dataBinding = binding;
      leaf.targetField = Member(binding.targetType.type, member);
      var element = new GameObject(name + "Element", typeof(RectTransform));
      element.transform.SetParent(leaf.transform, false);
      element.SetActive(false);
      leaf.elementPrefab = element.AddComponent<DataBindingListElement>();
      leaf.elementPrefab.SetListElementType(leaf.listElementType);
      return element;
    }

    private static SerializableFieldPropertyInfo Member(System.Type type, string name) {
      PropertyInfo property = type.GetProperty(name);
      return property != null ? SerializableFieldPropertyInfo.Get(property) : SerializableFieldPropertyInfo.Get(type.GetField(name));
    }

    /// <summary>
    /// The data binding leaves under the object update at a fixed interval: shown in a running game, a random offset would
    /// draw from the game's random sequence at each update.
    /// </summary>
    internal static void FixedIntervals(GameObject root) {
      foreach (DataBindingLeaf leaf in root.GetComponentsInChildren<DataBindingLeaf>(true)) leaf.randomUpdateOffset = false;
    }
  }
}
