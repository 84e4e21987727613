namespace ProjectAutomata
{
    /// <summary>
    /// Completes when the player manipulates the camera in the configured way. While it is active,
    /// TutorialManager lets the camera mode be toggled only if that is the manipulation asked for.
    /// </summary>
    [TutorialObjectiveName("Camera Manipulation")]
    public class CameraManipulationTutorialObjective : TutorialObjective
    {
        public CameraManipulationType manipulation;

        public override bool CheckCompleted(object action)
        {
            var cameraAction = action as CameraManipulatedGameAction;
            return cameraAction != null && cameraAction.manipulation == manipulation;
        }
    }
}
