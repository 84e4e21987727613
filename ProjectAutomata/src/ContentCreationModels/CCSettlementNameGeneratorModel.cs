/*
 * Copies name generator settings straight onto a SettlementNameGenerator: the training names,
 * order, length limits and forbidden phrase lists.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(SettlementNameGenerator))]
    public class CCSettlementNameGeneratorModel : CCSingleSOModel<SettlementNameGenerator>
    {
        public string[] trainingNames;
        public int order;
        public int minLength;
        public int hardMaxLength;
        public int softMaxLength;
        /// <summary>
        /// Kept as a plain string; unlike the language fields of other models, it isn't resolved to
        /// a Language asset.
        /// </summary>
        public string language;
        public string[] forbiddenPhrases;
        public string[] forbiddenLastWords;

        public override void LoadData()
        {
            obj.trainingNames = this.trainingNames;
            obj.order = this.order;
            obj.minLength = this.minLength;
            obj.hardMaxLength = this.hardMaxLength;
            obj.softMaxLength = this.softMaxLength;
            obj.language = this.language;
            obj.forbiddenPhrases = this.forbiddenPhrases;
            obj.forbiddenLastWords = this.forbiddenLastWords;
        }
    }
}
