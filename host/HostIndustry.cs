// The parts of the production, transport and trade content that no content model expresses, made by the host as the
// engine would load them with the base game's prefabs: the icons shown over buildings (blank placeholders: an icon,
// its fill, its text), the building panel and its destinations tab, the shops' demand formula; and, once the content
// folder is read, what the buildings', vehicles' and road's component models leave unset.
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using TMPro;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host {
  public static class HostIndustry {
    /// <summary>The tiles around a warehouse in which it serves buildings.</summary>
    public const float WarehouseRadius = 15f;

    private static EfficiencyIcon s_EfficiencyIcon;

    /// <summary>The icons over buildings that content files name (the recipe users' "ProductIcon"), before they are read.</summary>
    public static IEnumerable<Object> Assets() {
      ProductIcon productIcon = Icon<ProductIcon>("ProductIcon", OverlayIcon.IconType.Product);
      SerializedData.Set(productIcon, "_progressFill", Child<Image>("Progress", productIcon.transform));
      SerializedData.Set(productIcon, "_disabledFill", Child<Image>("Disabled", productIcon.transform));
      s_EfficiencyIcon = Icon<EfficiencyIcon>("EfficiencyIcon", OverlayIcon.IconType.Efficiency);
      s_EfficiencyIcon.textField = Child<TextMeshProUGUI>("Text", s_EfficiencyIcon.transform);
      BuildingRequirementAlertIcon alertIcon = Icon<BuildingRequirementAlertIcon>("AlertIcon", OverlayIcon.IconType.Notification);
      SerializedData.Set(alertIcon, "_colors", ScriptableObject.CreateInstance<NotificationPriorityColorPalette>());
      // Shops read their demand from the first formula of their formula category; neither the category nor a
      // formula's category has a content model. The demand per consumption grows with the town and with how
      // often the product can be made.
      var shopDemand = ScriptableObject.CreateInstance<FormulaCategory>();
      shopDemand.name = shopDemand.categoryName = "ShopDemand";
      var demandFormula = ScriptableObject.CreateInstance<Formula>();
      demandFormula.name = "ShopDemand";
      demandFormula._category = shopDemand;
      demandFormula.formula = "max(1, population * producedAmount * consumeInterval / (max(timeToProduce, 1) * 400) * tierValue * difficulty)";
      return new Object[] { productIcon, alertIcon, BuildingPanel(), shopDemand, demandFormula };
    }

    /// <summary>
    /// The contents of building panel tabs that content files name (ModLoader's assets, before they are read): the
    /// destinations tab, with the lists the player picks a destination or a warehouse from. Kept inactive, as a
    /// panel wakes the tab it shows.
    /// </summary>
    public static IEnumerable<Object> PanelContents() {
      var destinations = new GameObject("DestinationsPanel", typeof(RectTransform));
      destinations.SetActive(false);
      var viewModel = destinations.AddComponent<DestinationsPanelViewModel>();
      // The lists are popups, shown while the player picks from them (a toggle leaf each, below).
      viewModel.destinationSelectionUi = Child<BuildingOverviewUI>("Destinations", destinations.transform);
      viewModel.destinationSelectionUi.gameObject.SetActive(false);
      viewModel.warehouseSelectionUI = Child<BuildingOverviewUI>("Warehouses", destinations.transform);
      viewModel.warehouseSelectionUI.gameObject.SetActive(false);
      // The destinations list offers what takes the product of the slot being set, and the places of the player's
      // contracts for it: a data binding hands the slot's product to the list's filter (which no code sets).
      DataBinding panel = HostPanels.Bind<DestinationsPanelViewModel>(destinations);
      DataBinding slot = HostPanels.Node(panel, "selectedSlot");
      var product = destinations.AddComponent<DataBindingGenericLeaf>();
      product.dataBinding = slot;
      product.targetField = UI.SerializableFieldPropertyInfo.Get(typeof(ManualDestinationSlot).GetProperty("product"));
      product.genericTargetObject = viewModel.destinationSelectionUi;
      product.genericTargetField = UI.SerializableFieldPropertyInfo.Get(typeof(BuildingOverviewUI).GetProperty("productOutputFilter"));
      // Each list shows while the panel says its popup is visible, and then runs its own refresh.
      HostPanels.Shown<DestinationsPanelViewModel>(panel, "destinationSelectionPopupVisible", viewModel.destinationSelectionUi.gameObject);
      HostPanels.Shown<DestinationsPanelViewModel>(panel, "warehouseSelectionPopupVisible", viewModel.warehouseSelectionUI.gameObject);
      // The lists' rows: a group each, whose click selects it, with its buildings, a row each whose click picks it (the
      // slot's destination, or the warehouse) and whose button looks at it; hovered, a row shows the line to it. Each list
      // sorts by the distance from the tab's building, which it leaves out.
      foreach (BuildingOverviewUI list in new[] { viewModel.destinationSelectionUi, viewModel.warehouseSelectionUI }) {
        DataBinding picker = HostPanels.Bind<BuildingOverviewUI>(list.gameObject);
        HostPanels.Leaf(panel, "building", list, "contextBuilding");
        GameObject group = HostPanels.List(list.transform, "Groups", picker, "groups");
        var groupRow = group.GetComponent<DataBindingListElement>();
        HostPanels.Click(group, picker, "SelectGroup", groupRow);
        GameObject building = HostPanels.List(group.transform, "Buildings", groupRow, "buildings");
        var buildingRow = building.GetComponent<DataBindingListElement>();
        HostPanels.Click(building, panel, list == viewModel.destinationSelectionUi ? "SelectDestination" : "SelectWarehouse", buildingRow, "building");
        HostPanels.ClickChild(building.transform, "LookAtBuilding", picker, "LookAtBuilding", buildingRow, "building");
        HostPanels.Leaf(buildingRow, "building", building.AddComponent<UI.ShowDestinationLineOnHover>(), "building");
      }
      // The tab's buttons, each shown while it applies: manual destinations or automatic delivery to a warehouse, the
      // nearest warehouse or one picked from the warehouses list, the pulls' cycles, the cancel of a pick; and the
      // automatic deliveries that the building's production predicts, a row each with a button that looks at the warehouse.
      (UnityEngine.Events.UnityAction action, string shown)[] buttons = {
        (viewModel.ToggleAutoWarehouseMode, "canUseAutoWarehouseMode"), (viewModel.ToggleAutoPushTargetMode, "canUseAutoPushTargetMode"),
        (viewModel.BeginWarehouseSelection, "canUseAutoPushTargetMode"), (viewModel.IncrementAwhCycles, "hasCycles"),
        (viewModel.DecrementAwhCycles, "hasCycles"), (viewModel.CancelSelection, "anyPopupVisible")
      };
      foreach ((UnityEngine.Events.UnityAction action, string shown) in buttons)
        HostPanels.Shown<DestinationsPanelViewModel>(panel, shown, HostPanels.AddButton(destinations.transform, action.Method.Name, action).gameObject);
      GameObject delivery = HostPanels.List(destinations.transform, "AutoDeliveries", panel, "autoWhDispatches");
      HostPanels.ClickChild(delivery.transform, "LookAtDestination", delivery.GetComponent<DataBindingListElement>(), "LookAtDestination");
      Resources.Add("HostPrefabs/DestinationsPanel", destinations);
      return new Object[] { destinations };
    }

    /// <summary>
    /// The window that opens when the player clicks a building ("BuildingPanel", the buildings' default context
    /// UI): the panel's view model shows a tab for each building panel module that fits the building.
    /// </summary>
    private static ContextBasedUI BuildingPanel() {
      var go = new GameObject("BuildingPanel", typeof(RectTransform));
      go.SetActive(false);
      go.AddComponent<DataBindingGameObjectRoot>();
      ContextBasedUI window = go.AddComponent<ContextBasedUI>();
      BuildingPanelViewModel panel = go.AddComponent<BuildingPanelViewModel>();
      panel.content = (RectTransform)Child<RectTransform>("Content", go.transform).transform;
      panel.contentAnimation = go.AddComponent<AnimationSet>();
      HostScenes.BuildingPanelButtons(panel);
      TitleBar(panel);
      Resources.Add("HostPrefabs/BuildingPanel", go);
      go.SetActive(true);
      return window;
    }

    /// <summary>
    /// The window's title bar (a prefab's, so each copy calls its own panel): the tab strip, a tab for each module that
    /// fits the building, whose click shows it; and the window's buttons: turn the building on or off and mute its
    /// notifications (each shown while the player may), pin, minimize, the selected tab's help, look at the building, close.
    /// </summary>
    private static void TitleBar(BuildingPanelViewModel panel) {
      Transform bar = Child<RectTransform>("TitleBar", panel.transform).transform;
      DataBinding binding = HostPanels.Bind<BuildingPanelViewModel>(bar.gameObject);
      bar.GetComponent<DataBindingGameObjectRoot>().context = panel.gameObject;
      GameObject tab = HostPanels.List(bar, "Tabs", binding, "tabs");
      HostPanels.Click(tab, binding, "SelectTab", tab.GetComponent<DataBindingListElement>(), null, typeof(BuildingPanelTabViewModel));
      HostPanels.Shown<BuildingPanelViewModel>(binding, "canToggleBuilding", HostPanels.AddButton(bar, "ToggleBuilding", panel.ToggleBuilding).gameObject);
      HostPanels.Shown<BuildingPanelViewModel>(binding, "canToggleNotifications", HostPanels.AddButton(bar, "ToggleNotifications", panel.ToggleNotifications).gameObject);
      UnityEngine.Events.UnityAction[] buttons = { panel.TogglePin, panel.ToggleMinimized, panel.ShowTabHelp, panel.LookAtBuilding, panel.Close };
      foreach (UnityEngine.Events.UnityAction button in buttons) HostPanels.AddButton(bar, button.Method.Name, button);
    }

    /// <summary>Completes the buildings of the content folder with what their component models don't set.</summary>
    public static void Complete(List<Object> loaded) {
      // Trucks read the road's one-way tiles, a module of its reality layer that no content model adds.
      var road = GameData.instance.GetAsset<ConnectivityNetwork>("Road");
      road.realityLayer.gameObject.AddComponent<OneWayTraversabilityModule>();
      // A truck gives way to others through its lock override, which no content model adds.
      foreach (TruckMover truck in loaded.OfType<Vehicle>().Select(v => v.GetComponent<TruckMover>()).Where(t => t))
        truck.gameObject.AddComponent<VehicleLockOverride>();
      foreach (Building building in loaded.OfType<Building>()) {
        BuildingEfficiency efficiency = building.GetComponent<BuildingEfficiency>();
        if (efficiency) efficiency.efficiencyIconPrefab = s_EfficiencyIcon;
        // A building that sends vehicles keeps its transport requests and paths in a BuildingTransportManager and
        // orders its kinds of transport with a TransportPriorityResolver; a warehouse finds its clients in range with
        // a BuildingDiscoverer. No content model adds these.
        if (building.GetComponent<TransportManagerUser>() || building.GetComponent<VehicleDispatcher>()) {
          building.gameObject.AddComponent<BuildingTransportManager>();
          building.gameObject.AddComponent<TransportPriorityResolver>();
        }
        // A transport user's error for a destination with a road there but none back (while the way back is still
        // searched for, one of the game's threads), which its model doesn't set: its error for no road there.
        foreach (TransportManagerUser user in building.GetComponents<TransportManagerUser>())
          user.cannotGoBackToOriginError = user.cannotReachDestinationError;
        Warehouse warehouse = building.GetComponent<Warehouse>();
        if (warehouse) {
          building.gameObject.AddComponent<BuildingDiscoverer>().baseRadius = WarehouseRadius;
          // The warehouse's model sets none of its fields: which buildings are shops, and the stat of its clients.
          warehouse.shopTag = GameData.instance.GetAsset<BuildingTag>("Shop");
          warehouse.clientsStat = HostContent.Register(Stat(building.name + "Clients"));
        }
        // Where trucks stop at a building, which the model looks up among the children of the look it adds (missing art:
        // the blank one, which has none): on the building's tile beside its road connection.
        BuildingConnectionManager connector = building.GetComponent<BuildingConnectionManager>();
        Connection entrance = connector ? connector.connections?.FirstOrDefault(c => c.network == "Road") : null;
        if (entrance != null && connector.parkingPath.Length == 0) {
          var spot = new GameObject("ParkingSpot").transform;
          spot.SetParent(building.transform, false);
          spot.localPosition = new Vector3(entrance.x, 0, entrance.y) - Tile.GetRotation(entrance.direction) * Vector3.forward;
          spot.localRotation = Tile.GetRotation(Tile.InvertDirection(entrance.direction));
          connector.parkingPath = new[] { spot };
        }
        // A farm's field grows its crop without resource nodes; the field's model has no field for it.
        Field field = building.GetComponent<Field>();
        if (field) field.maxResources = 0;
      }
      // A shop belongs to the settlement types and tiers that place it, which its model doesn't set: the town's. Every
      // town has the grocery store from its first tier; the other shops are those a town advancing picks from.
      foreach (Shop shop in loaded.OfType<Building>().Select(b => b.GetComponent<Shop>()).Where(s => s)) {
        shop.settlementTypes = GameData.instance.GetAssets<SettlementType>();
        shop.settlementTiers = GameData.instance.GetAssets<SettlementTier>().Where(t => shop.name == "GroceryStore" || t.tierId > 0).ToList();
      }
      // Food sells in amounts up to a cap per shop, read from the product categories' modifiers.
      var modifiers = GameData.instance.GetAsset<ProductCategoryModifierInfo>("ProductCategoryModifiers");
      var food = GameData.instance.GetAsset<ProductCategory>("Food");
      if (modifiers && food && !modifiers.HasCategory(food))
        modifiers.modifiers.Add(new ProductCategoryModifierInfo.Entry { category = food, priceModifier = 1, growthModifier = 1, demandCap = new RangedInt(5, 20) });
      // The destinations tab lists the player's warehouses in the group that the content folder names.
      foreach (BuildingPanelModule module in loaded.OfType<BuildingPanelModule>()) {
        DestinationsPanelViewModel destinations = module.GetComponent<DestinationsPanelViewModel>();
        if (destinations) destinations.warehousesGroup = GameData.instance.GetAsset<BuildingSelectionCategoryGroup>("Warehouses");
      }
    }

    private static Stat Stat(string id) {
      var stat = ScriptableObject.CreateInstance<Stat>();
      stat.name = stat.statId = id;
      return stat;
    }

    /// <summary>A blank icon prefab: its image and background, and the tracker that keeps it over its building.</summary>
    internal static T Icon<T>(string name, OverlayIcon.IconType type) where T : OverlayIcon {
      var go = new GameObject(name, typeof(RectTransform));
      go.SetActive(false);
      T icon = go.AddComponent<T>();
      SerializedData.Set(icon, "_iconType", type);
      SerializedData.Set(icon, "_icon", Child<SVGImporter.SVGImage>("Icon", go.transform));
      SerializedData.Set(icon, "_iconBackground", Child<SVGImporter.SVGImage>("Background", go.transform));
      SerializedData.Set(icon, "_tracker", go.AddComponent<TrackGameObject>());
      Resources.Add("HostPrefabs/" + name, go);
      go.SetActive(true);
      return icon;
    }

    internal static T Child<T>(string name, Transform parent) where T : Component {
      var go = new GameObject(name, typeof(RectTransform));
      go.transform.SetParent(parent, false);
      return go.AddComponent<T>();
    }
  }
}
