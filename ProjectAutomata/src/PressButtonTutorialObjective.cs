/*
 * Completes once InputManager reports the configured button as pressed down, with the check
 * requested on every frame through pollEveryFrame.
 */
namespace ProjectAutomata
{
    [TutorialObjectiveName("Press Button")]
    public class PressButtonTutorialObjective : TutorialObjective
    {
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton button;

        public override bool pollingEnabled => true;
        public override bool pollEveryFrame => true;

        public override bool PollObjectiveCompleted()
        {
            return InputManager.GetButtonDown(button);
        }
    }
}
