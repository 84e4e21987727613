/*
 * Wraps an actor for listing and gives it a sort key that puts the human player first, the State
 * last and other actors in id order.
 */
namespace ProjectAutomata
{
    public class ActorInfoElement
    {
        public IActor actor { get; }

        public int SortingIndex { get => GetSortingIndex(); }

        public ActorInfoElement(IActor actor)
        {
            this.actor = actor;
        }

        private int GetSortingIndex()
        {
            if (actor is HumanPlayer)
                return int.MinValue;
            if (actor is State)
                return int.MaxValue;
            return actor.id;
        }
    }
}
