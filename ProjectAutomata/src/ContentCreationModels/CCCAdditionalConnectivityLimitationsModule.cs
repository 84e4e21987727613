/*
 * Copies the three connectivity restriction flags from content data onto an
 * AdditionalConnectivityLimitations component. Each field starts as true, so a restriction stays
 * on unless the content sets it to false.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(AdditionalConnectivityLimitations))]
	public class CCCAdditionalConnectivityLimitationsModule : ContentCreationComponentModel<AdditionalConnectivityLimitations>
	{
		/* fields */
		public bool preventNetworkPerpendicularToSlope = true;
		public bool preventDiagonalOnSlopes = true;
		public bool preventDiagonalCrossNoTiles = true;	

		
		/* load data */
		protected override void _LoadData(AdditionalConnectivityLimitations component) {
			
			component.preventDiagonalCrossNoTiles = preventDiagonalCrossNoTiles;
			component.preventDiagonalOnSlopes = preventDiagonalOnSlopes;
			component.preventNetworkPerpendicularToSlope = preventNetworkPerpendicularToSlope;
		}
	}
}
