/*
 * Copies the slot count onto a ProductSpecificProductStorage; the field defaults to zero when
 * content omits it.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(ProductSpecificProductStorage))]
	public class CCCProductSpecificProductStorageModel : ContentCreationComponentModel<ProductSpecificProductStorage>
	{
		/* fields */
		public int slots;
		
		
		/* load data */
		protected override void _LoadData(ProductSpecificProductStorage component) {
			
			component.slots = slots;
		}
	}
}
