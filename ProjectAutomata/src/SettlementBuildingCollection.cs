/*
 * The building collection for settlements. It also keeps lists of shop and residential components,
 * updated as buildings are added or removed, and remembers a ContractsTarget component.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class SettlementBuildingCollection : ActorBuildingCollection
    {
        public List<Shop> shops { get; } = new List<Shop>();
        
        public List<ResidentialBuilding> houses { get; } = new List<ResidentialBuilding>();
        
        public ContractsTarget contractTarget { get; private set; }

        protected override void AddBuildingComponents(Building building)
        {
            base.AddBuildingComponents(building);
            this.UpdateBuildingComponents(building, shops);
            this.UpdateBuildingComponents(building, houses);
            // The latest added building that has a ContractsTarget replaces the previous one, and
            // removing a building does not clear it.
            var contractTarget = building.GetComponent<ContractsTarget>();
            if (contractTarget)
                this.contractTarget = contractTarget;
        }

        protected override void RemoveBuildingComponents(Building building)
        {
            base.RemoveBuildingComponents(building);
            this.UpdateBuildingComponents(building, shops, true);
            this.UpdateBuildingComponents(building, houses, true);
        }
    }
}
