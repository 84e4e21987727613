/*
 * Runs the settlement's configured needs. Each call counts every need's counter down, and a need
 * that has reached zero is rolled against its chance and then reset. Due needs wait while building
 * requests are pending or while they require production that is disabled. Counters reset on world
 * ready and on settlement reset.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class SettlementNeedsFulfiller : SettlementBehaviour, ISettlementNeedsFulfiller, ISettlementResetAndSpawnListener
    {
        private readonly IDictionary<SettlementNeed, int> _intervals = new Dictionary<SettlementNeed, int>();

        private void ResetIntervals()
        {
            _intervals.Clear();
            foreach (var need in config.needs)
                _intervals[need] = need.interval;
        }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            ResetIntervals();
        }

        /// <summary>
        /// Example: with interval 3 the counter goes 2, 1, 0, and on the third call the need fires
        /// if the roll is below chance, then resets to 3. The countdown happens before the
        /// pending-request check, so counters keep falling, and due needs fire as soon as the queue
        /// is empty. The counter resets even when the roll fails.
        /// </summary>
        public void TryFulfillNeeds()
        {
            if (settlement.isDead)
                return;
            
            foreach (SettlementNeed need in config.needs)
                _intervals[need]--;

            if (settlement.buildingQueue.pendingRequestCount > 0) 
                return;

            foreach (SettlementNeed need in config.needs)
            {
                if (need.requiresProductionEnabled && !SettlementManager.instance.productionEnabled)
                    continue;

                if (_intervals[need] > 0)
                    continue;
                
                if (World.instance.deterministicRandom.NextDouble() < need.chance)
                    need.TryFulfill(this.settlement);
                
                _intervals[need] = need.interval;
            }
        }

        public bool CanResetAndSpawn(out string error)
        {
            error = null;
            return true;
        }

        public void ResetAndSpawn(int population)
        {
            ResetIntervals();
        }
    }
}
