/*
 * Callback that receives a vehicle once it has been created.
 */
namespace ProjectAutomata
{
    public interface IVehicleCreatedCallbackReceiver
    {
        void OnCreated(Vehicle vehicle);
    }
}
