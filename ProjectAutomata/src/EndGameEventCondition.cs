/*
 * Adds a latched met flag and event subscription hooks to end conditions.
 */
namespace ProjectAutomata
{
	public abstract class EndGameEventCondition : EndGameCondition
	{
		public bool isMet { get; protected set; }
		public abstract void Subscribe();
		public abstract void Unsubscribe();
	}
}
