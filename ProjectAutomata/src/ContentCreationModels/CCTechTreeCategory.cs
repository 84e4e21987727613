/*
 * Loads a TechTreeCategory. The category base loader runs first, and then the themed SVG icon,
 * resolved by name, and the UI order are set.
 */
using Newtonsoft.Json;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(TechTreeCategory))]
    public class CCTechTreeCategory : CCDataCategoryModelBase<TechTreeCategory>
    {
        [CCMValidationFieldAlias("icon")]
        public string svgIcon;
        public int uiOrder;

        public override void LoadData()
        {
            base.LoadData();
            obj.icon = new ThemedSVGAsset(ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon));
            obj.uiOrder = uiOrder;
        }
    }
}
