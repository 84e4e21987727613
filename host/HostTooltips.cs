// The tooltips and the recipe book of the scene "game". The hint tooltip at the pointer (SimpleTooltip, on an overlay
// canvas of its own, which it keeps across scene loads): the build modes' costs and refusals, the terraforming tools'
// size and cost, the hovers' texts. The product tooltip (TooltipManager with its ProductTooltip) that a product icon
// opens on hover, with the recipes that use the product while its key is held. The recipe book (RecipeBookUI), the
// window manager's static panel of its kind: the products of the gatherers', farms' and factories' buildings, a search
// field and its results, the selected product's recipe with a product icon for each ingredient and result, and its
// buttons (build, tech tree, back, previous and next recipe, close). The HUD's toolbar opens it, as a click on a product
// icon does; the toolbar also opens the help panel, and the tech tree screen is the static panel of its kind.
using System.Collections.Generic;
using ProjectAutomata;
using SVGImporter;
using TMPro;
using UI;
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
      // Browsing: each category lists its buildings, each building the products it makes; a click selects one.
      GameObject category = HostPanels.List(go.transform, "Categories", binding, "categories");
      GameObject building = HostPanels.List(category.transform, "Buildings", category.GetComponent<DataBindingListElement>(), "subCategories");
      SelectOnClick(HostPanels.List(building.transform, "Products", building.GetComponent<DataBindingListElement>(), "products"), binding, null);
      SelectOnClick(HostPanels.List(go.transform, "SearchResults", binding, "searchResults"), binding, typeof(RecipeBookUI.SearchResult).GetField("product"));

      book.recipeUi = Add<RecipeUIViewHelper>(Child("Recipe", go.transform, true));
      DataBinding recipe = HostPanels.Bind<RecipeUIViewHelper>(book.recipeUi.gameObject);
      foreach (string product in new[] { "ingredient1", "ingredient2", "ingredient3", "result1", "result2", "result3" })
        HostPanels.Leaf(recipe, product, ProductIcon(product, book.recipeUi.transform), "product");

      Button build = Add<Button>(Child("Build", go.transform, true));
      build.onClick.AddListener(book.StartBuildMode);
      // Read once the book has started, which selects its first recipe: the building of none is no building.
      DataBindingToggleLeaf unlocked = HostPanels.Shown<RecipeBookUI>(binding, "isCurrentRecipeAndBuildingUnlocked", build.gameObject);
      unlocked.disableAwakeUpdate = unlocked.disableOnEnableUpdate = true;
      Button techTree = Add<Button>(Child("TechTree", go.transform, true));
      techTree.onClick.AddListener(book.OpenTechTree);
      HostPanels.Shown<RecipeBookUI>(binding, "showTechTreeButton", techTree.gameObject);
      Add<Button>(Child("Back", go.transform, true)).onClick.AddListener(book.GoBack);
      Button previous = Add<Button>(Child("PreviousRecipe", go.transform, true));
      previous.onClick.AddListener(book.SelectPrevRecipe);
      Button next = Add<Button>(Child("NextRecipe", go.transform, true));
      next.onClick.AddListener(book.SelectNextRecipe);
      HostPanels.Shown<RecipeBookUI>(binding, "moreThanOneRecipe", previous.gameObject);
      HostPanels.Shown<RecipeBookUI>(binding, "moreThanOneRecipe", next.gameObject);
      Add<Button>(Child("Close", go.transform, true)).onClick.AddListener(() => go.SetActive(false));

      ToolbarButton(go, toolbar, () => WindowManager.instance.OpenStaticPanel(StaticPanelType.RecipeBook));
      ToolbarButton(Object.FindObjectOfType<Campaign.CampaignController>().helpPanelViewModel.gameObject, toolbar,
        () => WindowManager.instance.OpenStaticPanel(StaticPanelType.Help));
    }

    /// <summary>The window manager's static panels that the scene holds: the recipe book, the help panel and the tech tree screen.</summary>
    private static void StaticPanels(WindowManager windows, Transform hud) {
      windows.panels.recipeBook = hud.Find("RecipeBook").gameObject;
      windows.panels.help = Object.FindObjectOfType<Campaign.CampaignController>().helpPanelViewModel.gameObject;
      windows.panels.techTree = hud.Find("TechTree").gameObject;
    }

    /// <summary>The recipe tab's icon of what the building makes (a data binding hands it the product), which opens the product's tooltip.</summary>
    internal static void RecipeTabProduct(GameObject tab) =>
      HostPanels.Leaf(HostPanels.Bind<RecipeUserUIView>(tab), "currentOutputDefinition", ProductIcon("Product", tab.transform), "product");

    /// <summary>A product icon: hovered, it opens the product's tooltip above it; clicked, the product in the recipe book.</summary>
    private static OpenProductTooltip ProductIcon(string name, Transform parent) {
      OpenProductTooltip icon = HostIndustry.Child<OpenProductTooltip>(name, parent);
      icon.positionOffset = new Vector2(0, 40);
      return icon;
    }

    /// <summary>A click on a list's element (its product, or the member of it that holds the product) selects it in the recipe book.</summary>
    private static void SelectOnClick(GameObject element, DataBinding book, System.Reflection.FieldInfo product) {
      DataBindingInvoker invoker = Add<DataBindingInvoker>(element);
      invoker.targetBinding = book;
      invoker.targetMethod = SerializableMethodInfo.Get(typeof(RecipeBookUI).GetMethod("SelectProduct", new[] { typeof(RecipeBookUI.Product) }));
      invoker.argumentLeaves = new[] {
        new DataBindingInvoker.ArgumentLeaf {
          binding = element.GetComponent<DataBindingListElement>(), isDirectBinding = product == null,
          fieldProperty = product == null ? null : SerializableFieldPropertyInfo.Get(product)
        }
      };
      UnityEditor.Events.UnityEventTools.AddPersistentListener(Add<Button>(element).onClick, invoker.Invoke);
    }
  }
}
