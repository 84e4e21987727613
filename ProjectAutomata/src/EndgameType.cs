/*
 * Outcome at the end of a game: success or failure.
 */
namespace ProjectAutomata
{
	public enum EndgameType
	{
		SUCCESS,
		FAILURE
	}
}
