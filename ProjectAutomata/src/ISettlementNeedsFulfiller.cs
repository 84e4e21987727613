
/*
 * Single hook that tries to fulfil a settlement's needs.
 */
namespace ProjectAutomata 
{
    public interface ISettlementNeedsFulfiller
    {
        void TryFulfillNeeds();
    }
}
