// The tooltips and the recipe book of the scene "game". The hint tooltip at the pointer (SimpleTooltip, on an overlay
// canvas of its own, which it keeps across scene loads): the build modes' costs and refusals, the terraforming tools'
// size and cost, the hovers' texts. The product tooltip (TooltipManager with its ProductTooltip) that a product icon
// opens on hover, with the towns that sell the product and the recipes that use it while its key is held. The recipe book (RecipeBookUI), the
// window manager's static panel of its kind: the products of the gatherers', farms' and factories' buildings, a search
// field and its results, the selected product's recipe with a product icon for each ingredient and result, and its
// buttons (build, tech tree, back, previous and next recipe, close). The HUD's toolbar opens it, as a click on a product
// icon does; the toolbar also opens the help panel, and the tech tree screen is the static panel of its kind.
using System.Collections.Generic;
using ProjectAutomata;
using SVGImporter;
using TMPro;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;

namespace Host {
  public static partial class HostScenes {
    /// <summary>The hint tooltip, which follows the pointer hints when a build mode opens it, and the product tooltip.</summary>
    private static void Tooltips(Transform hud) {
      var hint = new GameObject("SimpleTooltip", typeof(RectTransform));
      hint.SetActive(false);
      hint.transform.SetParent(Add<Canvas>("TooltipCanvas").transform, false);
      SimpleTooltip tooltip = Add<SimpleTooltip>(hint);
      Add<CanvasGroup>(hint);
      SerializedData.Set(tooltip, "background", Add<Image>(hint));
      tooltip.Text = HostIndustry.Child<TextMeshProUGUI>("Text", hint.transform);
      SVGImage arrow = HostIndustry.Child<SVGImage>("Arrow", hint.transform);
      SerializedData.Set(tooltip, "arrow", arrow.transform);
      SerializedData.Set(tooltip, "outlineImages", new List<SVGImage> { arrow });
      SerializedData.Set(tooltip, "greyColor", new Color(0.25f, 0.25f, 0.25f));
      SerializedData.Set(tooltip, "creamColor", new Color(1f, 0.96f, 0.85f));
      // It wakes, takes the instance and hides until a tooltip opens.
      hint.SetActive(true);

      GameObject products = Child("ProductTooltips", hud, false);
      TooltipManager manager = Add<TooltipManager>(products);
      manager.productTooltip = Add<ProductTooltip>(Add<RectTransform>(Child("ProductTooltip", products.transform, true)).gameObject);
      SerializedData.Set(manager.productTooltip, "_usedInButton", HostInput.Button("ShowProductUses"));
      DataBinding binding = HostPanels.Bind<ProductTooltip>(manager.productTooltip.gameObject);
      GameObject usedIn = HostPanels.List(manager.productTooltip.transform, "UsedIn", binding, "usedInRecipes").transform.parent.gameObject;
      HostPanels.Shown<ProductTooltip>(binding, "usedInVisibleAndHasUses", usedIn);
      // The towns whose shops sell the product, dearest first.
      HostPanels.List(manager.productTooltip.transform, "SellingTowns", binding, "sellingSettlements");
      products.SetActive(true);
    }

    /// <summary>
    /// The recipe book, closed until the player opens it, and the toolbar's buttons that open it and the help panel as
    /// the window manager's static panels.
    /// </summary>
    private static void RecipeBook(Transform hud, Transform toolbar) {
      GameObject go = Child("RecipeBook", hud, false);
      RecipeBookUI book = Add<RecipeBookUI>(go);
      book.buildingCategories = new DataCategory[] { Asset<BuildingCategory>("GathererBuildings"), Asset<BuildingCategory>("Farms"), Asset<BuildingCategory>("Factories") };
      book.techTreePanelName = "Tech Tree";
      book.searchField = Add<TMP_InputField>(Child("Search", go.transform, true));
      book.searchField.onSubmit.AddListener(text => book.SelectDefaultResult());
      DataBinding binding = HostPanels.Bind<RecipeBookUI>(go);
      // Browsing: each category lists its buildings, each building the products it makes; a click selects a product.
      GameObject category = HostPanels.List(go.transform, "Categories", binding, "categories");
      GameObject building = HostPanels.List(category.transform, "Buildings", category.GetComponent<DataBindingListElement>(), "subCategories");
      // A click on a category or a building opens or closes it.
      foreach (GameObject row in new[] { category, building }) HostPanels.Click(row, binding, "ToggleCategory", row.GetComponent<DataBindingListElement>());
      GameObject products = HostPanels.List(building.transform, "Products", building.GetComponent<DataBindingListElement>(), "products");
      HostPanels.Click(products, binding, "SelectProduct", products.GetComponent<DataBindingListElement>(), null, typeof(RecipeBookUI.Product));
      // Under a product, the recipes that use it: a click shows them in the book.
      GameObject usedIn = HostPanels.List(products.transform, "UsedIn", products.GetComponent<DataBindingListElement>(), "usedInRecipes");
      HostPanels.Click(usedIn, binding, "SelectProductReverse", products.GetComponent<DataBindingListElement>());
      GameObject result = HostPanels.List(go.transform, "SearchResults", binding, "searchResults");
      HostPanels.Click(result, binding, "SelectProduct", result.GetComponent<DataBindingListElement>(), "product", typeof(RecipeBookUI.Product));

      book.recipeUi = Add<RecipeUIViewHelper>(Child("Recipe", go.transform, true));
      DataBinding recipe = HostPanels.Bind<RecipeUIViewHelper>(book.recipeUi.gameObject);
      foreach (string product in new[] { "ingredient1", "ingredient2", "ingredient3", "result1", "result2", "result3" })
        HostPanels.Leaf(recipe, product, ProductIcon(product, book.recipeUi.transform), "product");

      Button build = HostPanels.AddButton(go.transform, "Build", book.StartBuildMode);
      // Read once the book has started, which selects its first recipe: the building of none is no building.
      DataBindingToggleLeaf unlocked = HostPanels.Shown<RecipeBookUI>(binding, "isCurrentRecipeAndBuildingUnlocked", build.gameObject);
      unlocked.disableAwakeUpdate = unlocked.disableOnEnableUpdate = true;
      HostPanels.Shown<RecipeBookUI>(binding, "showTechTreeButton", HostPanels.AddButton(go.transform, "TechTree", book.OpenTechTree).gameObject);
      HostPanels.AddButton(go.transform, "Back", book.GoBack);
      HostPanels.Shown<RecipeBookUI>(binding, "moreThanOneRecipe", HostPanels.AddButton(go.transform, "PreviousRecipe", book.SelectPrevRecipe).gameObject);
      HostPanels.Shown<RecipeBookUI>(binding, "moreThanOneRecipe", HostPanels.AddButton(go.transform, "NextRecipe", book.SelectNextRecipe).gameObject);
      HostPanels.AddButton(go.transform, "Close", () => go.SetActive(false));

      ToolbarButton(go, toolbar, () => WindowManager.instance.OpenStaticPanel(StaticPanelType.RecipeBook));
    }

    /// <summary>
    /// The window manager's static panels that the scene holds: the production overview, the recipe book, the help panel
    /// (the campaign's) and the tech tree screen.
    /// </summary>
    private static void StaticPanels(WindowManager windows, Transform hud, Transform toolbar) {
      windows.panels.economy = hud.Find("ProductionPanel").gameObject;
      windows.panels.recipeBook = hud.Find("RecipeBook").gameObject;
      windows.panels.help = HelpPanel(Object.FindObjectOfType<Campaign.CampaignController>().helpPanelViewModel, toolbar);
      windows.panels.techTree = hud.Find("TechTree").gameObject;
    }

    /// <summary>
    /// The help panel, closed until the toolbar's button opens it, as the recipe book's lists: its categories, each with
    /// its entries (a click selects one), and the entry selected, its title and its body's parts.
    /// </summary>
    private static GameObject HelpPanel(HelpPanelViewModel help, Transform toolbar) {
      DataBinding binding = HostPanels.Bind<HelpPanelViewModel>(help.gameObject);
      GameObject category = HostPanels.List(help.transform, "Categories", binding, "categoriesViewModels");
      var categoryBinding = category.GetComponent<DataBindingListElement>();
      HostPanels.Click(category, binding, "SelectCategory", categoryBinding);
      GameObject entry = HostPanels.List(category.transform, "Entries", categoryBinding, "enabledEntriesViewModels");
      HostPanels.Click(entry, categoryBinding, "SelectEntry", entry.GetComponent<DataBindingListElement>());
      GameObject selected = HostPanels.List(help.transform, "SelectedEntries", binding, "selectedEntries");
      HostPanels.List(selected.transform, "Content", selected.GetComponent<DataBindingListElement>(), "content");
      ToolbarButton(help.gameObject, toolbar, () => WindowManager.instance.OpenStaticPanel(StaticPanelType.Help));
      return help.gameObject;
    }

    /// <summary>The recipe tab's icon of what the building makes (a data binding hands it the product), which opens the product's tooltip.</summary>
    internal static void RecipeTabProduct(GameObject tab) =>
      HostPanels.Leaf(HostPanels.Bind<RecipeUserUIView>(tab), "currentOutputDefinition", ProductIcon("Product", tab.transform), "product");

    /// <summary>A product icon: hovered, it opens the product's tooltip above it; clicked, the product in the recipe book.</summary>
    internal static OpenProductTooltip ProductIcon(string name, Transform parent) {
      OpenProductTooltip icon = HostIndustry.Child<OpenProductTooltip>(name, parent);
      icon.positionOffset = new Vector2(0, 40);
      return icon;
    }
  }
}
