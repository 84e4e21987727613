/*
 * Update hook for vehicle work that runs on the main thread.
 */
namespace ProjectAutomata
{
    public interface IVehicleMainThreadUpdate
    {
        void MainThreadUpdate();
    }
}
