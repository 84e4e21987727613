/*
 * Fills a TechTree from authored data. The display name and UI order are copied. The SVG icon name
 * is resolved and wrapped in a ThemedSVGAsset, and the category name is resolved to a
 * TechTreeCategory asset.
 */
namespace ProjectAutomata.ContentCreationModels {
	[ContentCreationModel(entityType = typeof(TechTree))]
	public class CCTechTreeModel : CCSingleSOModel<TechTree> {

		[CCMValidationFieldAlias("techTreeName")]
		public string displayName;

		[CCMValidationFieldAlias("icon")]
		public string svgIcon;

		public string category;
		public int uiOrder;

		public override void LoadData() {
			obj.techTreeName = displayName;
			obj.icon = new ThemedSVGAsset(ContentCreationUtil.ResolveAsset<SVGImporter.SVGAsset>(svgIcon));
			obj.category = ContentCreationUtil.ResolveGameDataAsset<TechTreeCategory>(category);
            obj.uiOrder = uiOrder;
		}
	}
}
