/*
 * Description model that also keeps a read-only reference to the option it describes.
 */
namespace ProjectAutomata
{
	public class WorldOptionDescriptionModel : OptionDescriptionModel
	{
		public readonly NewGameOption option;

		public WorldOptionDescriptionModel(string headline, string description, NewGameOption option)
			: base(headline, description)
		{
			this.option = option;
		}
	}
}
