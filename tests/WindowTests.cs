/*
 * Builds a small UI scene for each test: a window manager on a canvas and a building-panel prefab.
 * The tests then check how windows opened by clicked objects are placed, closed, hidden and
 * focused. Each test opens panels through OpenFrom, which creates an opener and returns the window
 * it made. Removals are checked only after Engine.Step, because Unity destroys objects at the end
 * of a frame. Events sent through the shared EventDispatcher hide and show windows and block or
 * allow new panels.
 */
using System.Collections.Generic;
using UI.DataBindings;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Windows opened from objects the player clicks (building panels), kept by WindowManager.</summary>
  public class WindowTests
  {
    readonly WindowManager _windows;
    readonly ContextBasedUI _panelPrefab;

    public WindowTests()
    {
      Engine.Reset();
      var managers = new GameObject("Managers");
      managers.AddComponent<EventDispatcher>();
      // Disabled: its Update reads the keyboard, which the tests don't use.
      managers.AddComponent<EscapeControl>().enabled = false;

      var canvas = new GameObject("Canvas", typeof(RectTransform));
      // Kept inactive until the grid and audio events are set, because Unity runs a component's
      // Awake and OnEnable as soon as it is added to an active object.
      canvas.SetActive(false);
      canvas.AddComponent<Canvas>();
      _windows = canvas.AddComponent<WindowManager>();
      // Two columns of one row give two cells, so the first two windows land in separate cells, as
      // the first test checks.
      _windows.grid = new WindowManager.GridPositioningConfig { columnCount = 2, rowCount = 1, gridCellSize = new Vector2(300, 200), cascadeOffset = new Vector2(20, 20) };
      _windows.windowOpenedEvent = new ThemedAudioEvent(null);
      _windows.windowCLosedEvent = new ThemedAudioEvent(null);
      canvas.SetActive(true);

      // Built under an inactive parent, so the prefab itself never wakes as a window.
      var folder = new GameObject("Prefabs");
      folder.SetActive(false);
      var panel = new GameObject("BuildingPanel", typeof(RectTransform));
      panel.transform.SetParent(folder.transform);
      panel.AddComponent<DataBindingGameObjectRoot>();
      _panelPrefab = panel.AddComponent<ContextBasedUI>();
      Resources.Add("Test/BuildingPanel", panel);

      Engine.Step();
    }

    ContextBasedUI OpenFrom(string clickedObjectName)
    {
      var opener = new GameObject(clickedObjectName).AddComponent<OpenContextBasedUIOnClick>();
      opener.ui = _panelPrefab;
      opener.Open();
      // The opener keeps the window it created here, and this is what the tests inspect.
      return opener.alreadyExistingUI;
    }

    [Fact]
    public void EscapeClosesUnpinnedWindowsAndAFreedCellIsReused()
    {
      var factory = OpenFrom("Factory");
      var farm = OpenFrom("Farm");
      Vector2 firstCell = factory.rectTransform.anchoredPosition;
      Assert.NotEqual(firstCell, farm.rectTransform.anchoredPosition);

      farm.SetPinned(true);
      Assert.True(_windows.CloseUnpinnedWindows());
      Engine.Step();

      // Unity's overloaded equality makes a destroyed component compare equal to null; without the
      // step above, the deferred destroy would not have happened yet.
      Assert.True(factory == null);
      Assert.True(farm != null);
      // Only the pinned farm is left, so nothing closes and the call returns false.
      Assert.False(_windows.CloseUnpinnedWindows());
      // The factory's freed cell is the first free one again, so the new window takes it.
      Assert.Equal(firstCell, OpenFrom("Warehouse").rectTransform.anchoredPosition);
    }

    [Fact]
    public void PickingADestinationHidesTheOtherWindowsAndBlocksNewPanelsUntilDone()
    {
      var warehouse = OpenFrom("Warehouse");
      var farm = OpenFrom("Farm");
      var events = ManagerBehaviour<EventDispatcher>.instance;

      events.DispatchEvent(new HideAllWindowsExceptThisEvent(warehouse));
      events.DispatchEvent(default(RestrictBuildingPanelOpeningEvent));
      _windows.CloseUnpinnedWindows();
      Engine.Step();

      Assert.True(warehouse == null);
      Assert.True(farm != null);
      // The hidden farm outlives the closing of unpinned windows, while the warehouse it was
      // hidden for is destroyed.
      Assert.False(farm.gameObject.activeSelf);
      Assert.False(_windows.buildingPanelOpeningAllowed);

      events.DispatchEvent(default(AllowBuildingPanelOpeningEvent));
      events.DispatchEvent(default(ShowAllHiddenWindowsEvent));

      Assert.True(farm.gameObject.activeSelf);
      Assert.True(_windows.buildingPanelOpeningAllowed);
    }

    [Fact]
    public void FocusMovesToTheFrontWindowAndAClosedWindowLosesIt()
    {
      var factory = OpenFrom("Factory");
      var farm = OpenFrom("Farm");
      var lost = new List<string>();
      factory.OnFocusLost += () => lost.Add("factory");
      farm.OnFocusLost += () => lost.Add("farm");

      factory.Focus();
      // Focus moves the window to its parent's last sibling slot, which Unity's UI draws in front.
      Assert.Equal(factory.transform.parent.childCount - 1, factory.transform.GetSiblingIndex());

      factory.CloseWindow();
      Engine.Step();

      // The farm loses focus when the factory is focused, and the factory loses it when it is
      // closed, in that order.
      Assert.Equal(new[] { "farm", "factory" }, lost);
    }
  }
}
