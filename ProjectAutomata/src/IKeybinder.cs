/*
 * Listens for a key to bind and reports it through a callback; it can be queried or cancelled.
 */
using System;

namespace ProjectAutomata
{
	public interface IKeybinder
	{
		void StartBinding(Action<Key> onBind, InputButton button = null);

		bool IsListening();

		void Cancel();
	}
}
