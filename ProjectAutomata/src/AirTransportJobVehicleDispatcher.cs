/*
 * Supplies the generic transport dispatcher with air transport jobs taken from JobPool.
 */
namespace ProjectAutomata
{
public class AirTransportJobVehicleDispatcher : TransportJobVehicleDispatcher<AirTransportJob>
{
    protected override AirTransportJob CreateTransportJob()
    {
        return JobPool<AirTransportJob>.GetPooled();
    }
}
}
