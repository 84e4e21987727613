/*
 * Pairs an action object with the IActor that performed it. The parameterless constructor leaves
 * both properties unset so that they can be filled in later.
 */
namespace ProjectAutomata
{
    /// <summary>
    /// An IActor performed a game action.
    /// </summary>
    public class GameActionPerformedEvent
    {
        public object action { get; set; }
        public IActor performer { get; set; }

        public GameActionPerformedEvent(){}
        public GameActionPerformedEvent(object action, IActor performer)
        {
            this.action = action;
            this.performer = performer;
        }
    }
}
