/*
 * Extends the transport manager user model for a RecipeWarehouseClient. base._LoadData sets the
 * errors and payment handler first, then cyclesMin, cyclesMax and cycles are copied. The warehouse
 * fields are excluded from validation.
 */
namespace ProjectAutomata.ContentCreationModels
{
    [ContentCreationComponentModel(componentType = typeof(RecipeWarehouseClient))]
    [CCMValidationSupressMissingFields("warehouse", "warehousesInRange")]
    public class CCCRecipeWarehouseClientModel : CCCTransportManagerUserModel<RecipeWarehouseClient>
    {
        public int cyclesMin;
        public int cyclesMax;
        public int cycles;

		protected override void _LoadData(RecipeWarehouseClient component)
		{
			base._LoadData(component);
            component.cyclesMax = cyclesMax;
            component.cyclesMin = cyclesMin;
            component.cycles = cycles;
        }
    }
}
