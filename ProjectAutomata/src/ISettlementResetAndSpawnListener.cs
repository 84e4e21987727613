
/*
 * Checks whether reset-and-spawn is allowed, giving an error message, then performs it for a
 * population.
 */
namespace ProjectAutomata
{
    public interface ISettlementResetAndSpawnListener
    {
        bool CanResetAndSpawn(out string error);
        void ResetAndSpawn(int population);
    }
}
