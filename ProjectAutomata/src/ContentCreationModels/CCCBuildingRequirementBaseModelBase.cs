/*
 * Shared base for building requirement models: it copies the causesBuildingDeactivation flag that
 * every BuildingRequirementBase component carries, and derived models extend it.
 */
namespace ProjectAutomata.ContentCreationModels
{
	public abstract class CCCBuildingRequirementBaseModelBase<T> : ContentCreationComponentModel<T> where T : BuildingRequirementBase
	{
		/* fields */
		public bool causesBuildingDeactivation;
		
		
		/* load data */
		protected override void _LoadData(T component) {
			component.causesBuildingDeactivation = causesBuildingDeactivation;
		}
	}
}
