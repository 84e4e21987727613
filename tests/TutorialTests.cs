/*
 * Tests what TutorialManager permits while an objective is active. StartTutorial wraps one
 * objective in a two-step tutorial and marks it active on a new manager. The constructor resets
 * the engine before each test, since xUnit builds the class anew for every test. Each test then
 * asks the manager about building, camera locks, the camera mode toggle or interaction, and one
 * also turns the tutorial off.
 */
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>What the active tutorial objective lets the player do, as TutorialManager answers it.</summary>
  public class TutorialTests
  {
    public TutorialTests()
    {
      Engine.Reset();
    }

    static TutorialManager StartTutorial(TutorialObjective objective)
    {
      var step = ScriptableObject.CreateInstance<TutorialStep>();
      step.objectives = new[] { objective };
      // A second step, since reaching the last step counts as completing the tutorial.
      var last = ScriptableObject.CreateInstance<TutorialStep>();
      last.objectives = new TutorialObjective[0];
      var tutorial = ScriptableObject.CreateInstance<Tutorial>();
      tutorial.steps = new[] { step, last };

      var manager = new GameObject("Tutorial").AddComponent<TutorialManager>();
      manager.tutorial = tutorial;
      manager.isTutorialActive = true;
      return manager;
    }

    [Fact]
    public void BuildingObjectiveAllowsOnlyItsTileAndDirectionAndLocksItsCameraControls()
    {
      var objective = ScriptableObject.CreateInstance<BuildBuildingTutorialObjective>();
      // Tile 42 facing North is the only placement allowed. A different direction, or the
      // neighbouring tile index 43, is refused.
      objective.tile = 42;
      objective.direction = Direction.North;
      objective.camera = new TutorialObjective.CameraParameters { lockOptions = CameraLockOptions.Zoom | CameraLockOptions.Rotate };
      var manager = StartTutorial(objective);

      Assert.True(manager.CanBuildAt(42, Direction.North));
      Assert.False(manager.CanBuildAt(42, Direction.East));
      Assert.False(manager.CanBuildAt(43, Direction.North));
      // A set of flags counts as locked only when every flag in it is locked. Zoom alone is, but
      // Zoom|MoveWithKeyboard is not, since MoveWithKeyboard is not among the lock options.
      Assert.True(manager.IsCameraLocked(CameraLockOptions.Zoom));
      Assert.False(manager.IsCameraLocked(CameraLockOptions.MoveWithMouse));
      Assert.False(manager.IsCameraLocked(CameraLockOptions.Zoom | CameraLockOptions.MoveWithKeyboard));
      // A building objective does not allow the camera mode toggle.
      Assert.False(manager.CanToggleCameraMode());

      // With the tutorial inactive, any tile and direction is allowed.
      manager.isTutorialActive = false;
      Assert.True(manager.CanBuildAt(43, Direction.South));
    }

    [Fact]
    public void CameraObjectiveAllowsTheModeToggleAndCompletesOnItsManipulationOnly()
    {
      var objective = ScriptableObject.CreateInstance<CameraManipulationTutorialObjective>();
      objective.manipulation = CameraManipulationType.ModeToggle;
      objective.camera = new TutorialObjective.CameraParameters();
      var manager = StartTutorial(objective);

      Assert.True(manager.CanToggleCameraMode());
      // A camera objective allows no building at all.
      Assert.False(manager.CanBuildAt(0, Direction.South));
      // Completion depends on the manipulation type. A Zoom action does not complete a ModeToggle
      // objective.
      Assert.False(objective.CheckCompleted(new CameraManipulatedGameAction(CameraManipulationType.Zoom, 1f)));
      Assert.True(objective.CheckCompleted(new CameraManipulatedGameAction(CameraManipulationType.ModeToggle, Vector3.zero, false)));
    }

    [Fact]
    public void ClickObjectiveLetsThePlayerInteractOnlyWithItsTargets()
    {
      var objective = ScriptableObject.CreateInstance<ClickGameObjectTutorialObjective>();
      objective.guid = "open-the-farm";
      objective.camera = new TutorialObjective.CameraParameters();
      var manager = StartTutorial(objective);
      // Targets register with the manager's indicators while enabled; these are made inactive.
      var target = CreateTarget("Farm", "open-the-farm");
      var otherTarget = CreateTarget("Factory", "open-the-factory");

      // Interaction is allowed only with a target whose objectiveGuid equals the objective's guid.
      // A different guid, or an object with no target component, is refused.
      Assert.True(manager.CanInteractWith(target));
      Assert.False(manager.CanInteractWith(otherTarget));
      Assert.False(manager.CanInteractWith(new GameObject("Shop")));
    }

    static GameObject CreateTarget(string name, string guid)
    {
      var go = new GameObject(name);
      go.SetActive(false);
      go.AddComponent<TutorialObjectiveTarget>().objectiveGuid = guid;
      return go;
    }
  }
}
