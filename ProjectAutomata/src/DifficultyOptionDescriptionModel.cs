/*
 * Description data for a difficulty option, adding a flag that DifficultyOptionDescription uses to
 * show its warning.
 */
namespace ProjectAutomata
{
    public class DifficultyOptionDescriptionModel : OptionDescriptionModel
    {
        public bool scoreWarning;

        public DifficultyOptionDescriptionModel(string headline, string description, bool scoreWarning)
            : base(headline, description)
        {
            this.scoreWarning = scoreWarning;
        }
    }
}
