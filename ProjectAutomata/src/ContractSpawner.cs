/*
 * Decides once per game day whether a new contract should be offered, and turns offered contracts
 * into auctions. On each day start it evaluates a formula fed with the days since the last offer
 * and the number of failed attempts. When the cooldown is over and a random draw falls below that
 * chance, a random settlement without a contract is asked to offer one. Settlements raise
 * OnContractOffered, which this class subscribes to after the initial build; the handler resets
 * the counters and cooldown and enqueues an auction whose reward is built from the contract. Both
 * handlers do nothing while the tutorial is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class ContractSpawner : MonoBehaviour, IWorldReadyListener, IFormulaArgumentsProvider
    {
        /// <summary>
        /// The result is compared to a draw in [0, 1), so 1 or more always passes and 0 or less
        /// never does.
        /// </summary>
        [SerializeField]
        [GameDataObjectProperty(null)]
        [FormerlySerializedAs("_spawnChangeFormula")]
        private Formula _spawnChanceFormula;

        /// <summary>
        /// Days after an offer during which no spawn is attempted.
        /// </summary>
        [SerializeField]
        private int _spawnCooldown;

        private int _daysWithNoSpawn;

        /// <summary>
        /// Days whose attempt produced no spawn, cooldown days included; reset on each offer.
        /// </summary>
        private int _failedSpawnCount;

        private int _cooldown;

        [GameDataObjectProperty(typeof(AuctionDefinition))]
        public AuctionDefinition auctionDefinition;

        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["daysWithNoSpawn"] = _daysWithNoSpawn;
            arguments["failedSpawnCount"] = _failedSpawnCount;
        }

        /// <summary>
        /// Offers are subscribed later, once the initial build completes.
        /// </summary>
        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            ManagerBehaviour<TimeManager>.instance.onDayStart += OnDayStart;
            ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted += OnInitialBuildCompleted;
        }

        /// <summary>
        /// Managers may already be destroyed during teardown, so each one is checked before
        /// unsubscribing.
        /// </summary>
        private void OnDestroy()
        {
            if (ManagerBehaviour<SettlementManager>.instance != null)
            {
                ManagerBehaviour<SettlementManager>.instance.initialBuildCompleted -= OnInitialBuildCompleted;
                foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
                {
                    ISettlementContractsManager contracts = settlement.contracts;
                    if (contracts != null)
                    {
                        contracts.OnContractOffered -= OnContractOffered;
                    }
                }
            }

            if (ManagerBehaviour<TimeManager>.instance != null)
            {
                ManagerBehaviour<TimeManager>.instance.onDayStart -= OnDayStart;
            }
        }

        private void OnInitialBuildCompleted(bool isFromSave)
        {
            foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                ISettlementContractsManager contracts = settlement.contracts;
                if (contracts != null)
                {
                    contracts.OnContractOffered += OnContractOffered;
                }
            }
        }

        private void OnContractOffered(Contract contract)
        {
            if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
            {
                return;
            }

            // Resetting here rather than in OnDayStart means an offer from any source, not only
            // the daily spawn, restarts the cooldown.
            _cooldown = _spawnCooldown;
            _daysWithNoSpawn = 0;
            _failedSpawnCount = 0;
            ContractRewardGenerator rewardGenerator = auctionDefinition.GetRewardGenerator<ContractRewardGenerator>();
            // The reward generator is given the contract before it generates the reward.
            rewardGenerator.contract = contract;
            Auction newAuction = auctionDefinition.GenerateAuction(contract.issuer, rewardGenerator.GenerateReward());
            newAuction.SetDescription(contract.ToString());
            ManagerBehaviour<AuctionsManager>.instance.EnqueueAuction(newAuction);
        }

        private void OnDayStart(GameDate gd)
        {
            if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
            {
                return;
            }

            double spawnChance = _spawnChanceFormula.Evaluate(this);
            // Example: with _spawnCooldown 3 and an offer made here, the decrement below lowers it
            // to 2 on that same day, so the next two days are blocked and the third can spawn
            // again.
            if (_cooldown <= 0 && ManagerBehaviour<World>.instance.deterministicRandom.NextDouble() < spawnChance)
            {
                // A pooled copy keeps the filtering off the manager's own list; it goes back to
                // the pool afterwards.
                List<SettlementBase> settlements = ListPool<SettlementBase>.Get(ManagerBehaviour<SettlementManager>.instance.settlements);
                // Only settlements without a current contract are candidates; if none remain, the
                // day still does not count as a failure.
                settlements.RemoveAll(s => s.contracts.hasContract);
                if (settlements.Count > 0)
                {
                    settlements.RandomItem(true).contracts.OfferNewContract(OfferContractOptions.Default);
                }
                ListPool<SettlementBase>.Return(settlements);
            }
            else
            {
                // Cooldown days count as failed attempts as well.
                _failedSpawnCount++;
            }

            // Clamped so the cooldown never drops below 0.
            _cooldown = Mathf.Max(0, _cooldown - 1);
            _daysWithNoSpawn++;
        }
    }
}
