/*
 * Copies a language's keycode and display name onto a Language object with no lookups.
 */
using Newtonsoft.Json;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(Language))]
    public class CCLanguageModel : CCSingleSOModel<Language>
    {
        public string keycode;
        public string displayName;

        public override void LoadData()
        {
            this.obj.keycode = this.keycode;
            this.obj.displayName = this.displayName;
        }
    }
}
