using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>
  /// The tooltips of the HUD: the hint at the pointer that the build modes fill, a product icon's tooltip; and the recipe
  /// book, which the toolbar and a click on a product icon open.
  /// </summary>
  public class TooltipTests
  {
    [Fact]
    public void TheBuildingModesCostAndRefusalsShowInTheTooltipAtThePointer()
    {
      TestPlayer.StartGame();
      var errors = new LoggedErrors();
      try
      {
        Building hq = TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        Building park = PlayedGame.Asset<Building>("Park");
        var ground = PlayedGame.Asset<CanBuildAtRestriction>("CanBuildAt");
        TestPlayer.Pick(ConstructionBarCommandBehaviour.OPEN_POLLUTION_MENU, park.constructionBarLabel);
        Direction rotation = BuildBuildingMode.instance.rotation;

        // Free ground in a region whose permit the player lacks; then on the headquarters; then a free spot of its own.
        Region other = RegionManager.instance.regions.First(r => r != hq.region);
        TestPlayer.Point(TestPlayer.FindSpot(park, other, rotation, 0, ground));
        SimpleTooltip tooltip = SimpleTooltip.instance;
        Assert.True(tooltip.gameObject.activeSelf);
        Assert.Same(RectTransformMouseTrack.instance.transform, tooltip.Context);
        Assert.Equal("INVALID PLACEMENT: YOU NEED THE REGION PERMIT OF THIS REGION.", tooltip.Text.text);
        // At the pointer's place on the screen, just above it.
        Input.MovePointer(new Vector3(Screen.width / 2, Screen.height / 2));
        TestPlayer.Run(2);
        Assert.Equal(Screen.width / 2, tooltip.transform.position.x, 0);
        Assert.InRange(tooltip.transform.position.y, Screen.height / 2 + 1, Screen.height / 2 + 200);
        TestPlayer.Point(hq.tile);
        Assert.Equal("INVALID PLACEMENT: SOMETHING IS IN THE WAY.", tooltip.Text.text);
        TestPlayer.Point(TestPlayer.FindSpot(park, hq.region, rotation));
        Assert.Equal(Currency.ToString(park.baseCost).ToUpper(), tooltip.Text.text);

        BuildBuildingMode.instance.StopMode();
        Assert.False(tooltip.gameObject.activeSelf);
        Assert.Empty(errors);
      }
      finally
      {
        errors.Dispose();
        Engine.Reset();
      }
    }

    [Fact]
    public void PointingAtADepositShowsWhatItHasLeftAndTheBuildingThatMinesItInTheTooltip()
    {
      PlayedGame.NewGame();
      var errors = new LoggedErrors();
      try
      {
        ResourceNode[] nodes = World.instance.resourceNodes.resourceNodes;
        int ore = PlayedGame.IronOreByARoad();
        SimpleTooltip tooltip = SimpleTooltip.instance;
        TestPlayer.Point(ore);
        Assert.True(tooltip.gameObject.activeSelf);
        Assert.Equal(nodes[ore].resourceAmount + " left", tooltip.Text.text);
        TestPlayer.Point(System.Array.FindIndex(nodes, n => !n));
        Assert.False(tooltip.gameObject.activeSelf);

        // A mine's shaft reserves a deposit: the tooltip names it.
        Building mine = PlayedGame.Place("IronMine", ore);
        PlayedGame.Place("IronOreHarvester", mine.tile, mine);
        ResourceNode mined = nodes.Single(n => n && n.reserved);
        TestPlayer.Point(System.Array.IndexOf(nodes, mined));
        Assert.Equal($"{mined.resourceAmount} left, mined by {mined.reserver.buildingName.ToUpper()}", tooltip.Text.text);
        Assert.Empty(errors);
      }
      finally
      {
        errors.Dispose();
        Engine.Reset();
      }
    }

    [Fact]
    public void HoveringTheRecipeTabsProductShowsItsTooltipAndAClickOpensItInTheRecipeBook()
    {
      PlayedGame.NewGame();
      var errors = new LoggedErrors();
      try
      {
        Building mill = PlayedGame.Place("Mill", SettlementManager.instance.settlements.First().region.center);
        GameObject tab = PlayedGame.OpenTab(mill, "Recipe");
        Engine.Step();
        OpenProductTooltip icon = tab.GetComponentInChildren<OpenProductTooltip>();
        icon.OnPointerEnter(new PointerEventData(null));
        ProductTooltip tooltip = TooltipManager.instance.productTooltip;
        Engine.Step();
        Assert.True(tooltip.gameObject.activeSelf);
        Assert.Equal("Flour", tooltip.productName);
        Assert.Equal("Mill", tooltip.producedAt);
        Assert.Equal("Wheat", tooltip.ingredientsString);
        // Its key held, it lists the recipes that use the product.
        GameObject usedIn = tooltip.transform.Find("UsedIn").gameObject;
        Assert.False(usedIn.activeSelf);
        Input.PressKey(KeyCode.LeftAlt, true);
        TestPlayer.Run(30);
        Assert.True(usedIn.activeSelf);
        Assert.Equal(new[] { "Bread" }, tooltip.usedInRecipes);
        Input.PressKey(KeyCode.LeftAlt, false);

        icon.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
        Assert.False(tooltip.gameObject.activeSelf);
        RecipeBookUI book = RecipeBookUI.instance;
        Assert.True(book.gameObject.activeInHierarchy);
        Assert.Equal("Flour", book.recipeUi.recipe.name);
        Assert.Empty(errors);
      }
      finally
      {
        errors.Dispose();
        Engine.Reset();
      }
    }

    [Fact]
    public void TheToolbarsRecipeBookIsBrowsedSearchedAndBuildsTheSelectedRecipesBuilding()
    {
      TestPlayer.StartGame();
      var errors = new LoggedErrors();
      try
      {
        Region region = TestPlayer.PlaceHq(TestPlayer.LargestRegion()).region;
        TestPlayer.Run(2);
        TestPlayer.Toolbar("RecipeBookButton");
        RecipeBookUI book = Object.FindObjectOfType<RecipeBookUI>();
        Assert.NotNull(book);
        TestPlayer.Run(2);

        // Browsing: the factories' bakery lists bread; a click shows its recipe, whose flour icon leads on to flour's.
        TestPlayer.ClickRow(book, TestPlayer.Rows<RecipeBookUI.Product>(book).Single(product => product.productName == "Bread"));
        Assert.Equal("Bread", book.recipeUi.recipe.name);
        TestPlayer.Run(30);
        OpenProductTooltip flour = book.recipeUi.transform.Find("ingredient1").GetComponent<OpenProductTooltip>();
        flour.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
        Assert.Equal("Flour", book.recipeUi.recipe.name);
        TestPlayer.ClickButton(book, "Back");
        Assert.Equal("Bread", book.recipeUi.recipe.name);

        // Searching: three letters list the matches; Enter selects the first.
        book.searchField.text = "whe";
        TestPlayer.Run(2);
        Assert.Equal("Wheat", Assert.Single(book.searchResults).product.productName);
        book.searchField.onSubmit.Invoke(book.searchField.text);
        Assert.Equal("Wheat", book.recipeUi.recipe.name);

        // Building from the recipe: the farm that grows wheat.
        TestPlayer.Run(2);
        TestPlayer.ClickButton(book, "Build");
        Building farm = PlayedGame.Asset<Building>("WheatFarm");
        Assert.Same(farm, BuildBuildingMode.instance.currentPrefab);
        TestPlayer.Click(TestPlayer.FindSpot(farm, region, BuildBuildingMode.instance.rotation));
        Assert.Single(Player.humanPlayer.buildings, b => b.prefab == farm);

        // The toolbar's help button opens the help panel, the window manager's other static panel.
        TestPlayer.Toolbar("HelpPanelButton");
        Assert.True(Object.FindObjectOfType<HelpPanelViewModel>());
        Assert.Empty(errors);
      }
      finally
      {
        errors.Dispose();
        Engine.Reset();
      }
    }
  }
}
