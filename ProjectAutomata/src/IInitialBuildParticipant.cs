/*
 * Takes part in an actor's initial build through its building queue, and has a priority value.
 */
namespace ProjectAutomata
{
	public interface IInitialBuildParticipant
	{
		int priority { get; }

		void PerformInitialBuild(ActorBuildingQueue buildingQueue);
	}
}
