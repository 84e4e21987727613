/*
 * Extends the shared settlement need loader with a tree resource resolved by name.
 */
using ProjectAutomata;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(SettlementTreesNeed))]
	public class CCSettlementTreesNeedModel : CCSettlementNeedModel<SettlementTreesNeed>
	{
		public string tree;

		public override void LoadData()
		{
			// Runs the shared need copy first, then resolves the tree name to a ResourceNode.
			base.LoadData();

			obj.tree = ContentCreationUtil.ResolveGameDataAsset<ResourceNode>(tree);
		}
	}
}
