/*
 * Sets a money bill category's name and resolves its SVG icon; displayName is stored in
 * categoryName, as its alias records.
 */
using SVGImporter;

namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationModel(entityType = typeof(MoneyBillCategory))]
    public class CCMoneyBillCategoryModel : CCSingleSOModel<MoneyBillCategory>
    {
        [CCMValidationFieldAlias("categoryName")]
        public string displayName;
        
        public string svgIcon;

        public override void LoadData()
        {
            obj.categoryName = this.displayName;
            obj.svgIcon      = ContentCreationUtil.ResolveAsset<SVGAsset>(this.svgIcon);
        }
    }
}
