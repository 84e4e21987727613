/*
 * Binds a condition to event type T. Once subscribed, each dispatched T is tested until one
 * passes, and from then on isMet stays true.
 */
namespace ProjectAutomata
{
	public abstract class EndGameEventCondition<T> : EndGameEventCondition
	{
		protected abstract bool Check(T e);

		public sealed override void Subscribe()
		{
			ManagerBehaviour<EventDispatcher>.instance.AddReceiver<T>(this, OnEvent);
		}

		public sealed override void Unsubscribe()
		{
			ManagerBehaviour<EventDispatcher>.instance.RemoveReceiver<T>(this);
		}

		private void OnEvent(T e)
		{
			if (isMet) return;
			if (Check(e))
			{
				isMet = true;
			}
		}

		/// <summary>
		/// Polling always returns false, so these conditions can end the game only through isMet.
		/// </summary>
		public override bool Check()
		{
			return false;
		}
	}
}
