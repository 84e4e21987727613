/*
 * Extends the base requirement model with a notification for BuildingRequirement components.
 * base._LoadData runs first to set causesBuildingDeactivation, then the notification name is
 * resolved to a NotificationSpecification.
 */
namespace ProjectAutomata.ContentCreationModels
{
	public abstract class CCCBuildingRequirementModelBase<T> : CCCBuildingRequirementBaseModelBase<T> where T : BuildingRequirement
	{
		/* fields */
		public string notification;
		
		
		
		/* load data */
		protected override void _LoadData(T component) {
			base._LoadData(component);

			component.notification = ContentCreationUtil.ResolveGameDataAsset<NotificationSpecification>(notification);
		}
	}
}
