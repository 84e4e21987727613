/*
 * Builds each world option's description model. Difficulty options get a difficulty model flagged
 * when they have any score modifiers, and every other option gets a world model referencing it.
 */
namespace ProjectAutomata
{
	public class WorldOptionsUI : ConfigurableOptionsUI
	{
		protected override OptionDescriptionModel GetDescription(NewGameOption option)
		{
			if (option is DifficultyOption)
			{
				bool hasScoreModifiers = (option as DifficultyOption).scoreModifiers.Length != 0;
				return new DifficultyOptionDescriptionModel(option.displayName, option.description, hasScoreModifiers);
			}
			return new WorldOptionDescriptionModel(option.displayName, option.description, option);
		}
	}
}
