/*
 * Copies the formula text onto a Formula asset, unparsed.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(Formula))]
	public class CCFormulaModel : CCSingleSOModel<Formula>
	{
		public string formula;

		public override void LoadData()
		{
			obj.formula = this.formula;
		}
	}
}
