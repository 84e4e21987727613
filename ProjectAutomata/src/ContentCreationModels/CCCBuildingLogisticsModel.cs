/*
 * Copies the two BuildingLogistics flags from content data onto the component. The attribute keeps
 * validation from reporting acceptedProducts and outgoingProducts as missing, because this model
 * has no fields for them.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(BuildingLogistics))]
	[CCMValidationSupressMissingFields("acceptedProducts", "outgoingProducts")]
	public class CCCBuildingLogisticsModel : ContentCreationComponentModel<BuildingLogistics>
	{
		public bool canAcceptAndProvideAll;
		public bool isOnlyAccessibleForOwner;
		
		
		/* load data */
		protected override void _LoadData(BuildingLogistics component) {
			
			component.canAcceptAndProvideAll = canAcceptAndProvideAll;
			component.isOnlyAccessibleForOwner = isOnlyAccessibleForOwner;
		}
	}
}
