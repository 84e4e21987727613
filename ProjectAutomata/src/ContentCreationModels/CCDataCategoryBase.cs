
/*
 * Loads data categories: the generic base copies the group and display name and resolves an
 * optional parent, so models for DataCategory subtypes can reuse it. CCDataCategoryModel applies
 * it to DataCategory itself.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(DataCategory))]
	public class CCDataCategoryModel: CCDataCategoryModelBase<DataCategory>
	{
	}
	
	public class CCDataCategoryModelBase<T>: CCSingleSOModel<T> where T : DataCategory
	{
		public string parentCategory;
		public string categoryGroupName;
		[CCMValidationFieldAlias("categoryName")]
		public string displayName;

		public override void LoadData()
		{
			obj.categoryGroupName = this.categoryGroupName;
			obj.categoryName = displayName;
			// An empty or missing parent name leaves parentCategory as it was.
			if (!string.IsNullOrEmpty(parentCategory))
			{
				obj.parentCategory = GameData.instance.GetAsset<DataCategory>(parentCategory);	
			}
			
		}
	}
}
