/*
 * Pairs StorageOverflow with an empty model. productList is excluded from missing-field
 * validation.
 */
namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(StorageOverflow))]
	[CCMValidationSupressMissingFields("productList")]
	public class CCCStorageOverflowModel : ContentCreationComponentModel<StorageOverflow>
	{
		protected override void _LoadData(StorageOverflow component) {
		}
	}
}
