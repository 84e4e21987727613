/*
 * Description data for a game option, with two flags that GameOptionDescription reads to show its
 * performance and scale warnings; both default to false.
 */
namespace ProjectAutomata
{
	public class GameOptionDescriptionModel : OptionDescriptionModel
	{
		public bool performanceWarning;

		public bool scaleWarning;

		public GameOptionDescriptionModel(string headline, string description, bool performanceWarning = false, bool scaleWarning = false)
			: base(headline, description)
		{
			this.performanceWarning = performanceWarning;
			this.scaleWarning = scaleWarning;
		}
	}
}
