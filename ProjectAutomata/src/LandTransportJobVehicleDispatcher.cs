/*
 * Supplies the generic transport dispatcher with land transport jobs taken from JobPool instead of
 * constructing them directly.
 */
namespace ProjectAutomata
{
    public class LandTransportJobVehicleDispatcher : TransportJobVehicleDispatcher<LandTransportJob>
    {
        protected override LandTransportJob CreateTransportJob()
        {
            return JobPool<LandTransportJob>.GetPooled();
        }
    }
}
