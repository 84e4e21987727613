/*
 * Sets a CullObject's radius and offset from content data. It calls ReRegister only after both
 * fields are written, so that call sees the new values.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(CullObject))]
	public class CCCCullObjectModel : ContentCreationComponentModel<CullObject>
	{
		/* fields */
		public float radius;
		public SerializableVector3 offset;
		
		
		/* load data */
		protected override void _LoadData(CullObject component) {
			
			component.radius = radius;
			component.offset = offset;
			component.ReRegister();
		}
	}
}
