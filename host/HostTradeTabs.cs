// The building panel's tabs of trade and storage (ModLoader's assets, made before the content folder is read), as the
// base game's prefabs would hold them: a shop's tab (its products with their demand, stock, capacity and price; a
// product's click opens the recipe book), a town hall's town tab (the town's growth, the goods it wants and its PR and
// marketing event), a warehouse's dispatch tab (its clients by category, for what they bring and for what they take,
// and the pull mode of the latter) and the storage tab of a building that stores goods (a row for each, dumped, sent to
// the closest warehouse or to a destination picked in the destinations tab). A click on a row calls the tab's method
// with the row's product, as the prefabs' buttons do through a data binding invoker. Once the content folder is read:
// the fields of the town and storage tabs that their models don't set.
using System.Collections.Generic;
using System.Linq;
using ProjectAutomata;
using UI;
using UI.DataBindings;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host {
  public static partial class HostPanels {
    /// <summary>The pull modes a warehouse's dispatch tab offers, in the order of their values.</summary>
    private static readonly string[,] PullModes = {
      { "Equally", "Takers get the warehouse's goods in turn." },
      { "Shops first", "Shops get the warehouse's goods before the other takers." },
      { "Others first", "The takers that aren't shops get the warehouse's goods before the shops." },
      { "Shops only", "Only shops get the warehouse's goods." },
      { "No shops", "Only the takers that aren't shops get the warehouse's goods." },
      { "Off", "Nobody gets the warehouse's goods." }
    };

    /// <summary>The tabs' contents, kept inactive as a panel wakes the tab it shows.</summary>
    private static IEnumerable<Object> TradeTabs() {
      // The shop's tab: its products, each a row whose click opens the recipe book at the product.
      GameObject shop = Content("ShopPanel");
      shop.AddComponent<ShopBuildingPanelViewModel>();
      ShopUIViewModel shopProducts = HostIndustry.Child<ShopUIViewModel>("Products", shop.transform);
      Leaf(Bind<ShopBuildingPanelViewModel>(shop), "moduleTarget", shopProducts, "shop");
      DataBinding products = Bind<ShopUIViewModel>(shopProducts.gameObject);
      GameObject product = List(shopProducts.transform, "Products", products, "products");
      Click(product, products, "OpenRecipeBook", product.GetComponent<DataBindingListElement>(), "product");

      // The town tab: the goods the town wants, and its PR and marketing event while one runs.
      GameObject town = Content("TownPanel");
      town.AddComponent<SettlementUiViewModel>();
      DataBinding settlement = Bind<SettlementUiViewModel>(town);
      List(town.transform, "WantedGoods", settlement, "seekedProduct");
      Shown<SettlementUiViewModel>(settlement, "isPrAndMarketingEventActive", HostIndustry.Child<RectTransform>("Event", town.transform).gameObject);
      // Its shops (a click looks at one), the goods it plans to make, and the scenario editor's types of town, shown
      // while the town may be edited (a click respawns it as one).
      GameObject townShop = List(town.transform, "Shops", settlement, "shops");
      Click(townShop, settlement, "CameraLookAt", townShop.GetComponent<DataBindingListElement>());
      List(town.transform, "PlannedProduction", settlement, "plannedProduction");
      GameObject types = HostIndustry.Child<RectTransform>("Types", town.transform).gameObject;
      GameObject type = List(types.transform, "Types", settlement, "settlementTypes");
      Click(type, type.GetComponent<DataBindingListElement>(), "Select");
      Shown<SettlementUiViewModel>(settlement, "canEdit", types);

      // The dispatch tab: the clients that bring goods to the warehouse and those that take them, by category, a row
      // each whose click turns its dispatch on or off (hovered, it shows the transport's line on the map); the takers'
      // pull mode, picked from its options.
      GameObject dispatch = Content("DispatchPanel");
      foreach (Warehouse.Operation operation in new[] { Warehouse.Operation.PUSH, Warehouse.Operation.PULL }) {
        WarehouseUIViewModel clients = HostIndustry.Child<WarehouseUIViewModel>(operation.ToString(), dispatch.transform);
        clients.dispatchType = operation;
        clients.awhPullModeOptions = Enumerable.Range(0, PullModes.GetLength(0)).Select(i => new WarehouseUIViewModel.AWHPullModeOption {
          name = PullModes[i, 0], tooltip = PullModes[i, 1], mode = (Warehouse.AwhPullMode)i
        }).ToArray();
        DataBinding binding = Bind<WarehouseUIViewModel>(clients.gameObject);
        GameObject category = List(clients.transform, "Categories", binding, "dispatchCategories");
        GameObject row = List(category.transform, "Dispatches", category.GetComponent<DataBindingListElement>(), "dispatches");
        var dispatchRow = row.GetComponent<DataBindingListElement>();
        Click(row, dispatchRow, "ToggleDispatch");
        // A category's button folds its rows away or shows them; a row's button looks at the client.
        ClickChild(category.transform, "ToggleExpanded", category.GetComponent<DataBindingListElement>(), "ToggleExpanded");
        Shown<WarehouseDispatchCategoryViewModel>(category.GetComponent<DataBindingListElement>(), "expanded", row.transform.parent.gameObject);
        ClickChild(row.transform, "LookAtDestination", dispatchRow, "LookAtDestination");
        Leaf(dispatchRow, null, row.AddComponent<ShowTransportLineOnHover>(), "warehouseDispatchViewModel");
        AddButton(clients.transform, "EnableAll", clients.EnableAll);
        AddButton(clients.transform, "DisableAll", clients.DisableAll);
        if (operation != Warehouse.Operation.PULL) continue;
        GameObject mode = List(clients.transform, "PullModes", binding, "awhPullModeOptions");
        Click(mode, binding, "OnAwhPullModeSelect", mode.GetComponent<DataBindingListElement>(), "mode");
      }

      // The storage tab: a row for each stored product, with its buttons and its icon (hovered for the product's
      // tooltip), and the button that dumps everything.
      GameObject storage = Content("StoragePanel");
      ProductStorageUIView storageView = storage.AddComponent<ProductStorageUIView>();
      DataBinding stored = Bind<ProductStorageUIView>(storage);
      GameObject good = List(storage.transform, "Products", stored, "products");
      var goodBinding = good.GetComponent<DataBindingListElement>();
      Leaf(goodBinding, "product", HostScenes.ProductIcon("Icon", good.transform), "product");
      ClickChild(good.transform, "Dump", stored, "Dump", goodBinding, "product");
      Shown<ProductStorageUIView.ProductUIViewModel>(goodBinding, "canSendToWarehouse",
        ClickChild(good.transform, "SendToWarehouse", stored, "SendToWarehouse", goodBinding, "product"));
      ClickChild(good.transform, "PickDestination", goodBinding, "BeginSelectingDestinationForProduct");
      AddButton(storage.transform, "DumpAll", storageView.DumpAll);
      return new[] { shop, town, dispatch, storage };
    }

    /// <summary>Sets the town and storage tabs' fields that their models don't: the permit and shops, the destinations tab.</summary>
    private static void CompleteTradeTabs(List<Object> loaded) {
      GameData data = GameData.instance;
      foreach (BuildingPanelModule module in loaded.OfType<BuildingPanelModule>()) {
        SettlementUiViewModel town = module.GetComponent<SettlementUiViewModel>();
        if (town) {
          town.requiredPermit = data.GetAsset<PermitType>("FullPermit");
          town.shopTag = data.GetAsset<BuildingTag>("Shop");
        }
        ProductStorageUIView storage = module.GetComponent<ProductStorageUIView>();
        if (storage) storage.destinationsModule = loaded.OfType<BuildingPanelModule>().Single(m => m.GetComponent<DestinationsPanelViewModel>());
      }
    }
  }
}
