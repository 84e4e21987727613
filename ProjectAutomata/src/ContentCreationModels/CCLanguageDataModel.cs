/*
 * Links language data to its Language asset and copies in the keys of the imported language asset
 * named by data; the imported asset itself isn't stored.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(LanguageData))]
    public class CCLanguageDataModel : CCSingleSOModel<LanguageData>
    {
        public string language;
        public string data;

        public override void LoadData()
        {
            obj.language = ContentCreationUtil.ResolveGameDataAsset<Language>(this.language);
            obj.keys = ContentCreationUtil.ResolveAsset<ImportedLanguage>(this.data).keys;
        }
    }
}
