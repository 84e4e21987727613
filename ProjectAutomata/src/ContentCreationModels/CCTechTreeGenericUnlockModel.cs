/*
 * After the shared unlock fields load, resolves each name in overrides to another
 * TechTreeGenericUnlock asset and stores the results as an array.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels {
	[ContentCreationModel(entityType = typeof(TechTreeGenericUnlock))]
	public class CCTechTreeGenericUnlockModel : CCTechTreeUnlockModel<TechTreeGenericUnlock> {

		public string[] overrides;

		public override void LoadData() {
			base.LoadData();
			obj.overrides = ContentCreationUtil.ResolveGameDataAssets<TechTreeGenericUnlock>(overrides).ToArray();
		}
	}
}
