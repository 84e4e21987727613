/*
 * Creates settlements in a shuffled region order until the settlement manager holds the target
 * count. Each settlement takes its population from a queue prepared up front.
 * InitializePopulationQueue spreads values over the configured population ranges in proportion to
 * their coverage, and MakeSettlement dequeues one value per settlement. The settlement type comes
 * from a blackboard map when one is present; otherwise it is drawn at random.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace ProjectAutomata
{
    [CreateAssetMenu (menuName = "Rise of Industry/WG/Operations/Settlements")]
    public class SettlementsWGOperation : WGOperation
    {
        // ---------------- Serialized Variables -------------------
        public SettlementGeneratorConfig _generatorConfig;

        public float settlementGenerationFrequency = 1f;
        public bool ensureAllTypes = false;

        // ------------------- Variables --------------------------
        readonly Queue<int> _populationQueue = new Queue<int>();

        List<SettlementConfig> _settlementConfigs = new List<SettlementConfig>();

        public override WGResult Execute(WGBlackboard blackboard)
        {
            GameData.instance.GetAssets(_settlementConfigs);

            var allRegions = new List<Region>(ManagerBehaviour<RegionManager>.instance.regions);
            allRegions.Shuffle(true);

            // Calculate Settlement Amount
            int settlementAmount = Mathf.CeilToInt(allRegions.Count * Mathf.Clamp01(settlementGenerationFrequency));
            settlementAmount = Mathf.Clamp(settlementAmount, 1, allRegions.Count);
            InitializePopulationQueue(settlementAmount);

            foreach (var region in allRegions)
            {
                // Compares against the manager's total, so any settlements it already holds count
                // toward the target.
                if(ManagerBehaviour<SettlementManager>.instance.settlementCount >= settlementAmount)
                {
                    break;
                }

                // A missing map leaves settlementTypeMap null, which GetSettlementType treats as
                // having no map.
                blackboard.TryGetValue("SETTLEMENT_TYPE_MAP_BLACKBOARD_ID", out Dictionary<Region, SettlementType> settlementTypeMap);
                region.settlement = MakeSettlement(region, GetSettlementType(region, settlementTypeMap));
            }

            return WGResult.Success();
        }

        SettlementBase MakeSettlement(Region region, SettlementType settlementType)
        {
            string name = region.regionName;
            int population = _populationQueue.Dequeue();
            // Chooses at random among the configs that can spawn this type.
            var settlementConfig = _settlementConfigs.FindAll(sc => sc.CanSpawnType(settlementType)).RandomItem(false);

            return ManagerBehaviour<SettlementManager>.instance.CreateSettlement(name, settlementType, population, region, settlementConfig);
        }

        SettlementType GetSettlementType(Region region, Dictionary<Region, SettlementType> settlementTypeMap)
        {
            if (settlementTypeMap != null && settlementTypeMap.TryGetValue(region, out var settlementType))
            {
                return settlementType;
            }

            //Random settlement type for tutorial/testing
            var types = GameData.instance.GetAssetsRO(typeof(SettlementType));
            return (SettlementType)types[world.deterministicRandom.Next(types.count)];
        }

        /// <summary>
        /// Throws when there is no generator config or no population range. Every range gets at
        /// least one value, so the queue can hold more values than there are settlements. Ranges
        /// are enqueued one after another, so any surplus at the end goes unused.
        /// </summary>
        void InitializePopulationQueue(int settlementCount)
        {
            if (!_generatorConfig || (_generatorConfig.initialPopulation.Length == 0))
            {
                throw new System.InvalidOperationException();
            }

            float coverageSum = _generatorConfig.initialPopulation.Sum(range => range.coverage);

            //Ratio
            var ratios = new Dictionary<SettlementPopulationRange, float>();
            foreach (var range in _generatorConfig.initialPopulation)
            {
                ratios[range] = range.coverage / coverageSum;
            }

            var distribution = new Dictionary<SettlementPopulationRange, int>();
            foreach (var range in _generatorConfig.initialPopulation)
            {
                // Example: coverages 3 and 1 with 4 settlements give ratios 0.75 and 0.25, so 3
                // and 1 values. With 2 settlements, the counts after the clamp are 2 and 1, one
                // more than needed.
                int calculatedCount = Mathf.RoundToInt(ratios[range] * settlementCount);
                distribution[range] = Mathf.Clamp(calculatedCount, 1, settlementCount);
            }

            //Fill queue
            foreach (var pair in distribution)
            {
                var range = pair.Key;
                int count = pair.Value;
                for (int i = 0; i < count; i++)
                {
                    EnqueuePopulationValue(range);
                }
            }

            // Fill with most probable range if queue is not full for some reason. 
            // Example: only one range defined.
            if (_populationQueue.Count < settlementCount)
            {
                // Rounding down can leave a shortfall: three equal coverages with 4 settlements
                // give 1 value each, so one more value is drawn from the highest-coverage range.
                var sortedRanges = new List<SettlementPopulationRange>(_generatorConfig.initialPopulation);
                sortedRanges.Sort((x, y) => y.coverage.CompareTo(x.coverage));

                var rangeToFillWith = sortedRanges[0];

                while (_populationQueue.Count < settlementCount)
                {
                    EnqueuePopulationValue(rangeToFillWith);
                }
            }
        }

        void EnqueuePopulationValue(SettlementPopulationRange range)
        {
            // maxPopulation + 1 makes the upper bound inclusive, because Random.Next excludes it.
            int population = World.instance.deterministicRandom.Next(range.minPopulation, range.maxPopulation + 1);
            _populationQueue.Enqueue(population);
        }
    }
}
