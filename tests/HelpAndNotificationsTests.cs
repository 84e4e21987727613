/*
 * Drives the running game as a player would, to check three HUD features: the help pop-up for a
 * competitor's building, research notifications, and a building's transport-line view. Each test
 * starts a game, collects logged errors across its whole body and asserts that none were raised,
 * then resets the engine in a finally block, so the next test starts from an empty engine even
 * when an assertion fails. PanelButton serves all three tests: it opens a building's context
 * panel, lets frames pass, and returns one of the panel's header buttons.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace ProjectAutomata.Tests
{
  /// <summary>
  /// The HUD's help pop-up and notifications, and a building's transport lines, as the player reaches them: a building
  /// panel's buttons, the main view's last help button, a notification's row.
  /// </summary>
  public class HelpAndNotificationsTests
  {
    /// <summary>
    /// Returns the named child under the panel's Header. Callers click it by passing its parent and
    /// the same name to ClickButton.
    /// </summary>
    static Transform PanelButton(Building building, string button)
    {
      var opener = building.GetComponent<OpenContextBasedUIOnClick>();
      opener.Open();
      // Lets thirty frames run before alreadyExistingUI is read, so the panel that Open asked for
      // is in place.
      TestPlayer.Run(30);
      return opener.alreadyExistingUI.transform.Find("Header/" + button);
    }

    [Fact]
    public void ACompetitorsBuildingsPanelOpensTheHelpOfAiControlledBuildingsAndTheLastHelpButtonShowsItAgain()
    {
      // One AI competitor is started, so that a second headquarters exists besides the player's.
      TestPlayer.StartGame(ai: 1);
      try
      {
        // Disposed at the end of the try block, after Assert.Empty(errors) has read what was
        // logged.
        using var errors = new LoggedErrors();
        AiPlayer ai = AiPlayerManager.instance.aiPlayers[0];
        Building hq = TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        // Until must report true, so the test fails if the competitor's headquarters is not built
        // in time.
        Assert.True(TestPlayer.Until(() => ai.hqBuilt));
        // The one pop-up is found once, and its context's active flag is checked after every click
        // that should show or hide it.
        var popup = Object.FindObjectOfType<HelpInfoViewModel>();
        HelpInfo aiHelp = HelpManager.instance.aiControlledBuilding;

        // The player's own headquarters has no help of its own; the competitor's has the AI-controlled building's.
        Assert.False(PanelButton(hq, "Help").gameObject.activeSelf);
        Transform help = PanelButton(ai.hq, "Help");
        Assert.True(help.gameObject.activeSelf);
        TestPlayer.ClickButton(help.parent, "Help");
        Assert.Same(aiHelp, HelpManager.instance.activeInfo);
        Assert.True(popup.context.activeSelf);
        Assert.Equal(aiHelp.info, popup.infoText);

        // Closed with its button, it comes back with the main view's last help button; a right click closes it.
        TestPlayer.ClickButton(popup, "Close");
        Assert.False(popup.context.activeSelf);
        // The last help button brings back the AI help even though the pop-up was closed, so the
        // last active info outlives closing.
        TestPlayer.ClickButton(Object.FindObjectOfType<MainUI>(), "LastHelpButton");
        Assert.Same(aiHelp, HelpManager.instance.activeInfo);
        Assert.True(popup.context.activeSelf);
        // A right-button pointer-down on the pop-up itself is the second way to close it. The
        // event needs no EventSystem here, so null is passed.
        popup.OnPointerDown(new PointerEventData(null) { button = PointerEventData.InputButton.Right });
        Assert.False(popup.context.activeSelf);
        Assert.Empty(errors);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void AFinishedResearchIsNotifiedUnderItsCategoryAndItsRowOpensTheTechTree()
    {
      PlayedGame.NewGame();
      try
      {
        using var errors = new LoggedErrors();
        // Research of the grocery store unlock is started by clicking its row in the tech tree.
        // The tree is then closed, so the notification's Open has to reopen it.
        var unlock = PlayedGame.Asset<TechTreeUnlock>("UnlockGroceryStore");
        TestPlayer.PlaceHq(TestPlayer.LargestRegion());
        TechTreeUnlockGrid grid = ResearchTests.OpenTechTree();
        TestPlayer.ClickRow(grid, TestPlayer.Rows<TechTreeUnlockUIViewModel>(grid).Single(c => c.unlock == unlock));
        FullscreenPanelManager.instance.ClosePanel();
        var panel = Object.FindObjectOfType<NotificationManagerViewModel>();
        // Nothing is notified before the research finishes.
        Assert.Empty(panel.categories);

        // Twelve in-game days let the research finish. The extra frames then let the notification
        // panel rebuild its rows.
        PlayedGame.RunDays(12);
        TestPlayer.Run(30);
        NotificationCategoryViewModel category = TestPlayer.Rows<NotificationCategoryViewModel>(panel).Single();
        Assert.Equal("Research", category.categoryName);
        // The notification rows are read only after the category's Toggle is clicked and more
        // frames have passed.
        TestPlayer.ClickRow(panel, category, "Toggle");
        TestPlayer.Run(30);
        NotificationViewModel notification = TestPlayer.Rows<NotificationViewModel>(panel).Single();
        // The notification's context is the unlock itself, and this is the key
        // GetNotificationForContext is later asked with.
        Assert.Same(unlock, notification.notification.context);

        // Opening the row opens the tech tree and removes the unlock's notification. Once the
        // panel updates, the category row is gone as well.
        TestPlayer.ClickRow(panel, notification, "Open");
        Assert.True(FullscreenPanelManager.instance.IsPanelOpen("Tech Tree"));
        Assert.Null(NotificationManager.instance.GetNotificationForContext(unlock));
        TestPlayer.Run(30);
        Assert.Empty(TestPlayer.Rows<NotificationCategoryViewModel>(panel));
        Assert.Empty(errors);
      }
      finally
      {
        Engine.Reset();
      }
    }

    [Fact]
    public void TheBuildingPanelsToggleShowsTheBuildingsTransportLinesAndASlotsRowShowsItsLineWhileHovered()
    {
      PlayedGame.NewGame();
      try
      {
        using var errors = new LoggedErrors();
        // Both buildings are placed by the centre tile of the first settlement's region.
        int town = SettlementManager.instance.settlements.First().region.center;
        Building warehouse = PlayedGame.Place("Warehouse", town);
        Building farm = PlayedGame.Place("WheatFarm", town);
        // Eight wheat in the farm's storage give the slot something to carry, so a vehicle can
        // become active.
        farm.storage.Put(PlayedGame.Asset<ProductDefinition>("Wheat"), 8);
        ManualDestinationSlot slot = PlayedGame.SendTo(farm, warehouse);
        TestPlayer.Speed(0);
        // The lines are checked only once a vehicle is active.
        Assert.True(TestPlayer.Until(() => VehicleManager.instance.activeVehicles > 0));
        var lines = TransportVisualizationManager.instance;

        // The farm's panel toggles its lines: the line of its slot along the road, and the warehouse in colour.
        TestPlayer.ClickButton(PanelButton(farm, "TransportLines").parent, "TransportLines");
        Assert.Same(farm, lines.building);
        // Until waits for any TransportLine to have points, since the line is not drawn at once.
        Assert.True(TestPlayer.Until(() => Object.FindObjectsOfType<TransportLine>().Any(l => l.lineRenderer.positionCount > 0)));
        // While the lines show, the destination warehouse sits on the TransportVisualisation
        // layer. Hiding them puts it back on Default.
        Assert.Equal(LayerMask.NameToLayer("TransportVisualisation"), warehouse.gameObject.layer);
        // A second click on the same button hides the lines.
        TestPlayer.ClickButton(PanelButton(farm, "TransportLines").parent, "TransportLines");
        Assert.False(lines.visible);
        Assert.Equal(LayerMask.NameToLayer("Default"), warehouse.gameObject.layer);

        // The slot's row in the destinations tab shows its one line while the pointer is over it.
        var hover = PlayedGame.SlotRow(farm, slot).GetComponent<UI.ShowTransportLineOnHover>();
        hover.OnPointerEnter(new PointerEventData(null));
        Assert.True(lines.visible);
        // Hovering shows a line without setting a building, unlike the panel toggle, which set
        // lines.building to the farm.
        Assert.Null(lines.building);
        hover.OnPointerExit(new PointerEventData(null));
        Assert.False(lines.visible);
        Assert.Empty(errors);
      }
      finally
      {
        Engine.Reset();
      }
    }
  }
}
