/*
 * Carries the settlement advancement that has just been completed, as the payload of an event.
 */
namespace ProjectAutomata
{
    public struct SettlementAdvancementCompletedEvent
    {
        public SettlementAdvancementCompletedEvent(SettlementAdvancement settlementAdvancement) { this.settlementAdvancement = settlementAdvancement; }

        public SettlementAdvancement settlementAdvancement;
    }
}
