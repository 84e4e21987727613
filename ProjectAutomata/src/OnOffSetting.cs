/*
 * Two-state setting with OFF at 0 and ON at 1.
 */
namespace ProjectAutomata
{
	public enum OnOffSetting
	{
		OFF, ON
	}
}
