// The input buttons: the content folder holds them (content/input_*.json, read through CCInputButtonModel); their
// categories have no content model and are made here, and the scenes' components that read buttons by field get
// them here, by name, as the engine's scene files would hold them.
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host {
  /// <summary>
  /// The scene methods expect the scene to be loaded and its content read first: they find
  /// components with FindObjectOfType, use each single match without a null check, and look buttons
  /// up in GameData by asset name.
  /// </summary>
  public static class HostInput {
    /// <summary>The buttons' categories, in the order the key bindings screen lists them.</summary>
    public static IEnumerable<ButtonCategory> Categories() {
      // The position in this array becomes uiOrder, so Game gets 0 and Debug gets 4; reordering it
      // reorders the key bindings screen.
      string[] names = { "Game", "Camera", "Interface", "Construction", "Debug" };
      for (int i = 0; i < names.Length; i++) {
        // The iterator is lazy: nothing is created until the result is enumerated, and each
        // enumeration creates a new set of five instances.
        var category = ScriptableObject.CreateInstance<ButtonCategory>();
        // The asset name and the shown category name are the same string, so a lookup by name
        // finds the category by its label.
        category.name = category.categoryName = names[i];
        category.categoryGroupName = "buttonCategories";
        category.uiOrder = i;
        yield return category;
      }
    }

    /// <summary>
    /// Every button below is fetched by the name its content asset has, so each string must match a
    /// name in the input content.
    /// </summary>
    internal static InputButton Button(string name) => GameData.instance.GetAsset<InputButton>(name);

    /// <summary>The main menu's debug key.</summary>
    public static void Menu(MainMenu menu) => menu.deletePlayerPrefsButton = Button("DeletePlayerPrefs");

    /// <summary>
    /// The scene "game": speed and pause, quick save and load, the camera's modes and controllers (each locked mode
    /// moved by the keyboard), the build modes, the map's overlays, regions, labels and icons.
    /// </summary>
    public static void Game() {
      SpeedControls speed = Object.FindObjectOfType<SpeedControls>();
      speed.pauseButton = Button("Pause");
      // The array index is the speed step: element 0 is Speed1 and element 2 is Speed3.
      speed.speedButtons = new[] { Button("Speed1"), Button("Speed2"), Button("Speed3") };
      QuicksaveManager quicksave = Object.FindObjectOfType<QuicksaveManager>();
      quicksave.quickSaveButton = Button("QuickSave");
      quicksave.quickLoadButton = Button("QuickLoad");

      CameraManager cameras = Object.FindObjectOfType<CameraManager>();
      // These fields are set by name through SerializedData, so the strings must match the
      // component's field names exactly; a rename is not caught at compile time.
      SerializedData.Set(cameras, "_toggleFlyby", Button("ToggleFlyby"));
      SerializedData.Set(cameras, "_toggleTopDown", Button("ToggleTopDown"));
      CameraRotationController rotation = Object.FindObjectOfType<CameraRotationController>();
      SerializedData.Set(rotation, "rotateLeftButton", Button("RotateCameraLeft"));
      SerializedData.Set(rotation, "rotateRightButton", Button("RotateCameraRight"));
      SerializedData.Set(rotation, "rotatePitchAxis", Button("CameraPitch"));
      // Every zoom controller in the scene gets the same three buttons, not just the first one
      // found.
      foreach (CameraZoomController zoom in Object.FindObjectsOfType<CameraZoomController>()) {
        SerializedData.Set(zoom, "mouseZoomAxis", Button("ZoomAxis"));
        SerializedData.Set(zoom, "zoomInButton", Button("ZoomIn"));
        SerializedData.Set(zoom, "zoomOutButton", Button("ZoomOut"));
      }
      foreach (CameraMovementController movement in Object.FindObjectsOfType<CameraMovementController>()) {
        SerializedData.Set(movement, "fastSpeedButton", Button("CameraFast"));
        SerializedData.Set(movement, "slowSpeedButton", Button("CameraSlow"));
        SerializedData.Set(movement, "_lookAtHqButton", Button("LookAtHeadquarters"));
        // The keyboard handler lives on the same object as its movement controller, so the
        // TopDownCameraMode check below looks at that camera's own mode.
        var keyboard = movement.gameObject.AddComponent<CameraKeyboardInputHandler>();
        keyboard.leftButton = Button("CameraLeft");
        keyboard.rightButton = Button("CameraRight");
        keyboard.upButton = Button("CameraUp");
        keyboard.downButton = Button("CameraDown");
        // The top-down view looks straight down: forward on the screen is the camera's up.
        keyboard.forwardIsUp = movement.GetComponent<TopDownCameraMode>() != null;
        // This replaces the whole inputHandlers array, so the keyboard handler becomes the
        // controller's only input handler.
        SerializedData.Set(movement, "inputHandlers", new CameraMovementInputHandler[] { keyboard });
      }
      // The flyby camera reuses the map camera's direction, fast and slow buttons, so rebinding
      // CameraLeft also changes flyby movement.
      SerializedData.Set(Object.FindObjectOfType<FlybyCameraMode>(), "_input", new FlybyCameraMode.InputSettings {
        moveLeftButton = Button("CameraLeft"), moveRightButton = Button("CameraRight"), moveForwardButton = Button("CameraUp"),
        moveBackButton = Button("CameraDown"), flyUpButton = Button("FlybyUp"), flyDownButton = Button("FlybyDown"),
        runButton = Button("CameraFast"), walkButton = Button("CameraSlow"), brakeButton = Button("FlybyBrake"),
        yawAxis = Button("FlybyYaw"), pitchAxis = Button("FlybyPitch"), fovAxis = Button("FlybyFieldOfView"),
        depthOfFieldAxis = Button("FlybyDepthOfField"), depthOfFieldDistanceAxis = Button("FlybyDepthOfFieldDistance"),
        toggleDepthOfField = Button("FlybyToggleDepthOfField")
      });

      Object.FindObjectOfType<BuildModeUndo>().undoButton = Button("Undo");
      BuildBuildingMode build = Object.FindObjectOfType<BuildBuildingMode>();
      SerializedData.Set(build, "_rotateButton", Button("RotateBuilding"));
      SerializedData.Set(build, "rotateBuildingAxis", Button("RotateBuildingAxis"));
      SerializedData.Set(build, "keepBuildingButton", Button("KeepBuilding"));
      Object.FindObjectOfType<BuildModeConnectivityNetwork>().reverseRoadIterationButton = Button("ReverseRoadDirection");
      BuildResourceNodeBuildMode brush = Object.FindObjectOfType<BuildResourceNodeBuildMode>();
      brush.brushIncreaseSizeButton = Button("BrushBigger");
      brush.brushDecreaseSizeButton = Button("BrushSmaller");
      brush.brushChangeSizeAxis = Button("BrushSizeAxis");
      SerializedData.Set(Object.FindObjectOfType<BuildEyedropperMode>(), "eyeDropperSettingsOnlyModeButton", Button("EyedropperSettingsOnly"));

      // Each key is an overlay's overlayId and each value the name of its input button. An overlay
      // with any other id is skipped and keeps its toggle unset.
      var overlays = new Dictionary<string, string> { { "pollution", "PollutionOverlay" }, { "traffic", "TrafficOverlay" }, { "grid", "GridOverlay" } };
      foreach (MapOverlayBase overlay in Object.FindObjectsOfType<MapOverlayBase>())
        if (overlays.TryGetValue(overlay.overlayId, out string button)) SerializedData.Set(overlay, "_toggleButton", Button(button));
      // The region, label and icon managers each hold a single toggle button, set directly on
      // their public fields.
      Object.FindObjectOfType<RegionManager>().regionToggleButton = Button("ToggleRegions");
      Object.FindObjectOfType<ObjectLabelManager>().toggleObjectLabelsButton = Button("ToggleLabels");
      Object.FindObjectOfType<ObjectIconManager>().toggleProductIconsButton = Button("ToggleProductIcons");
    }
  }
}
