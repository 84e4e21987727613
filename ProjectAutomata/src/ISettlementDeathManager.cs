
/*
 * Single hook that kills a settlement.
 */
namespace ProjectAutomata
{
    public interface ISettlementDeathManager
    {
        void KillSettlement();
    }
}
