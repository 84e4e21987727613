/*
 * Efficiency follows the settlement tier, defaulting to 1; the upkeep modifier is fixed at 1.
 */
namespace ProjectAutomata {
    public class BuildingSettlementEfficiency : BuildingBehaviour, IBuildingEfficiency {
        public float efficiency => (this.building.settlement?.tier != null) ? this.building.settlement.tier.efficiency : 1;
        public float upkeepModifier => 1;
    }
}
