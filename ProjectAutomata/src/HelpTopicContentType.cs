/*
 * Kind of content block in a help topic: text or image.
 */
namespace ProjectAutomata
{
	public enum HelpTopicContentType
	{
		TEXT,
		IMAGE
	}
}
