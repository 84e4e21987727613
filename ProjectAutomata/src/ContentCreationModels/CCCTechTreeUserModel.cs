/*
 * Fills the globalEffects of a TechTreeUser by looking up each name in effectPrefabs as a
 * TechTreeEffectCollection through GameData. The results keep the order of the names.
 */
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(TechTreeUser))]
	public class CCCTechTreeUserModel : ContentCreationComponentModel<TechTreeUser>
	{
		/* fields */
		public string[] effectPrefabs;
		
		
		/* load data */
		protected override void _LoadData(TechTreeUser component) {
			component.globalEffects = effectPrefabs.Select(p => GameData.instance.GetAsset<TechTreeEffectCollection>(p)).ToArray();
		}
	}
}
