/*
 * Levels of help shown: none, critical only, or all.
 */
namespace ProjectAutomata
{
	public enum HelpType
	{
		None,
		Critical,
		All
	}
}
