/*
 * New game option with an Initialize step, and a Dispose step through IDisposable.
 */
using System;

namespace ProjectAutomata
{
	public interface IDynamicNewGameOption : IDisposable
	{
		void Initialize();
	}
}
