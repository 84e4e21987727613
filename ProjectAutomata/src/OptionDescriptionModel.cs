/*
 * Headline and description text that OptionDescription copies into its two text fields when shown.
 */
namespace ProjectAutomata
{
	public abstract class OptionDescriptionModel
	{
		public string headline;

		public string description;

		public OptionDescriptionModel(string headline, string description)
		{
			this.headline = headline;
			this.description = description;
		}
	}
}
