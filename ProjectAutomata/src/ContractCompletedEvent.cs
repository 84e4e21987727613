/*
 * Carries a completed contract as the payload of an event.
 */
namespace ProjectAutomata
{
    public struct ContractCompletedEvent
    {
        public ContractCompletedEvent(Contract contract) { this.contract = contract; }

        public Contract contract;
    }
}
