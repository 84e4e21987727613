/*
 * Per-actor component that receives its actor on awake, then a world-ready call that says whether
 * the world came from a savegame.
 */
namespace ProjectAutomata
{
	public interface IActorComponent
	{
		IActor actor { get; }

		void OnActorAwake(IActor actor);

		void OnWorldBecameReady(bool isLoadedFromSavegame);
	}
}
