/*
 * Copies a help entry's guid and text onto a HelpInfo object, resolves its category as a game-data
 * HelpCategory, and resolves its image as a Texture asset.
 */
namespace ProjectAutomata.ContentCreationModels
{
    public class CCHelpInfoModel : CCSingleSOModel<HelpInfo>
    {
        public string guid;
        public string category;
        public string info;
        public string image;

        public override void LoadData()
        {
            this.obj.guid = this.guid;
            this.obj._category = ContentCreationUtil.ResolveGameDataAsset<HelpCategory>(this.category);
            this.obj.info = this.info;
            this.obj.image = ContentCreationUtil.ResolveAsset<UnityEngine.Texture>(this.image);
        }
    }
}
