/*
 * Declares the payload structs that travel with UI and gameplay events. Each one only stores its
 * constructor arguments in readonly fields and has no behaviour. Nothing in this file raises or
 * handles them, so the meaning of each field depends on the code that sends and receives the
 * event.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
  /// <summary>
  /// These are value types and are copied when passed, but reference fields such as GameObject, the
  /// view models or the buildings list still point to shared objects.
  /// </summary>
  public struct BuildingModuleOpenEvent {
    public readonly BuildingPanelViewModel buildingPanel;
    public readonly BuildingPanelModule module;
    public readonly GameObject moduleContext;
    public readonly bool userSelected;

    public BuildingModuleOpenEvent(BuildingPanelViewModel buildingPanel, BuildingPanelModule module, GameObject moduleContext, bool userSelected) {
      this.buildingPanel = buildingPanel;
      this.module = module;
      this.moduleContext = moduleContext;
      this.userSelected = userSelected;
    }
  }

  public struct BuildMenuOpenEvent
  {
    public readonly ConstructionBarCommand command;
    /// <summary>
    /// The reference cannot be reassigned, but the list itself stays mutable, so a handler that
    /// edits it changes what every other handler sees.
    /// </summary>
    public readonly List<BuildingConstructionBarMenuEntryViewModel> buildings;

    public BuildMenuOpenEvent(ConstructionBarCommand command, List<BuildingConstructionBarMenuEntryViewModel> buildings)
    {
      this.command = command;
      this.buildings = buildings;
    }
  }

  public struct ConstructionBarBuildingSelectEvent {
    public readonly Building building;

    public ConstructionBarBuildingSelectEvent(Building building) {
      this.building = building;
    }
  }

  public struct ConstructionBarCommandExecuteEvent {
    public readonly ConstructionBarCommand command;

    public ConstructionBarCommandExecuteEvent(ConstructionBarCommand command) {
      this.command = command;
    }
  }
  public struct ContextUIOpenEvent {
    public readonly ContextBasedUI ui;

    public ContextUIOpenEvent(ContextBasedUI ui) {
      this.ui = ui;
    }
  }

  public struct FullscreenPanelOpenEvent {
    public readonly GameObject panelGameObject;

    public FullscreenPanelOpenEvent(GameObject panelGameObject) {
      this.panelGameObject = panelGameObject;
    }
  }

  public struct HideAllWindowsExceptThisEvent {
    public readonly WindowController windowController;

    public HideAllWindowsExceptThisEvent(WindowController windowController) {
      this.windowController = windowController;
    }
  }

  public struct NotificationAddedEvent {
    public readonly Notification notification;

    public NotificationAddedEvent(Notification notification) {
      this.notification = notification;
    }
  }

  public struct StateCategorySelectEvent {
    public readonly DataCategory category;

    public StateCategorySelectEvent(DataCategory category) {
      this.category = category;
    }
  }

  public struct StaticPanelOpenedEvent {
    public readonly StaticPanelType panelType;

    public StaticPanelOpenedEvent(StaticPanelType panelType) {
      this.panelType = panelType;
    }
  }

  public struct ToggleDispatchEvent {
    public readonly bool toggledAll;

    public ToggleDispatchEvent(bool toggledAll) {
      this.toggledAll = toggledAll;
    }
  }

  public struct UIOpenedEvent {
    public readonly WindowController windowController;

    public UIOpenedEvent(WindowController windowController) {
      this.windowController = windowController;
    }
  }

  public struct UnlockSelectEvent {
    public readonly TechTreeUnlock unlock;

    public UnlockSelectEvent(TechTreeUnlock unlock) {
      this.unlock = unlock;
    }
  }
}
