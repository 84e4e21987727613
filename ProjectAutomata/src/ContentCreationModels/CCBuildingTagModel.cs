/*
 * Loads a building tag's flag and, only when given, resolves implied tag names to BuildingTag
 * assets.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(BuildingTag))]
	public class CCBuildingTagModel : CCSingleSOModel<BuildingTag>
	{
		public bool onlyImplicit;
		public string[] impliedTags;

		public override void LoadData()
		{
			obj.onlyImplicit = onlyImplicit;

			// A null list leaves obj.impliedTags unchanged.
			if (impliedTags != null)
				obj.impliedTags = ContentCreationUtil.ResolveGameDataAssets<BuildingTag>(impliedTags).ToArray();
		}
	}
}
