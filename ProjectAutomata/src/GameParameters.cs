/*
 * Declares GameParameters as an empty class with no members.
 */
namespace ProjectAutomata {
	public class GameParameters {
		
	}
}
