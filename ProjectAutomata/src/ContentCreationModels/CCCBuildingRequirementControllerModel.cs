/*
 * Configures a BuildingRequirementController from content data: the interval range becomes a
 * RandomAwait and the alert icon prefab name becomes an asset.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(BuildingRequirementController))]
	public class CCCBuildingRequirementControllerModel : ContentCreationComponentModel<BuildingRequirementController>
	{
		/* fields */
		public RangedFloat checkInterval;
		
		public float warmUpTime = 1;
		public string alertIconPrefab = "AlertIcon";
		
		
		/* load data */
		protected override void _LoadData(BuildingRequirementController component) {
			// The RangedFloat's minValue and maxValue map straight across, so a range of 2 to 5
			// gives intervalMin 2 and intervalMax 5.
			component.checkInterval   = new RandomAwait() { intervalMin = checkInterval.minValue, intervalMax = checkInterval.maxValue };
			component.alertIconPrefab = ContentCreationUtil.ResolveGameDataAsset<BuildingRequirementAlertIcon>(alertIconPrefab);
		}
	}
}
