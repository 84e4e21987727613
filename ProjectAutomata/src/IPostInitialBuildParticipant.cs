/*
 * Callback interface invoked when the initial build has completed.
 */
namespace ProjectAutomata
{
    public interface IPostInitialBuildParticipant
    {
        void OnInitialBuildCompleted();
    }
}
