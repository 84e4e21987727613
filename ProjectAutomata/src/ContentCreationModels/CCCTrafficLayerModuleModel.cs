/*
 * Copies the ushort cooling value onto a TrafficLayerModule, falling back to the field's initial
 * value when content leaves it unset.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(TrafficLayerModule))]
	public class CCCTrafficLayerModuleModel : ContentCreationComponentModel<TrafficLayerModule>
	{
		/* fields */
		public ushort cooling = 21845;
		
		
		/* load data */
		protected override void _LoadData(TrafficLayerModule component) {
			
			component.cooling = this.cooling;
		}
	}
}
