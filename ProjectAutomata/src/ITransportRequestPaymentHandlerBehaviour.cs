
/*
 * Savegame component that prices vehicle dispatches and pays for them. Costs come either from a
 * request or from origin, destination, distance and product amount.
 */
namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public interface ITransportRequestPaymentHandlerBehaviour
    {
        float PayVehicleDispatch(TransportRequest request, Vehicle vehicle);
        float GetVehicleDispatchCost(TransportRequest request, Vehicle vehicle);
        float GetVehicleDispatchCost(BuildingLogistics origin, BuildingLogistics destination, Vehicle vehicle, int distance, int productAmount);
    }
}
