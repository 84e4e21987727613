/*
 * Severity of a game data validation issue: warning or error.
 */
namespace ProjectAutomata
{
	public enum GameDataValidationErrorType
	{
		WARNING,
		ERROR
	}
}
