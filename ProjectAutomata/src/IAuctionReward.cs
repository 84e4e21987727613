/*
 * Auction reward that can be claimed by an actor, reset, serialized and deserialized, and that
 * exposes a building context.
 */
namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public interface IAuctionReward
	{
		void ClaimReward(IActor actor);

		void ResetReward();

		void Deserialize();

		void Serialize();

		Building GetContext();
	}
}
