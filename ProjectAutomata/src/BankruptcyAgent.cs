/*
 * At each month end, checks the actor's balance. When it is negative, the agent sets the
 * bankruptcy stat, dispatches a BankruptEvent and puts the actor's assets up for auction. AI
 * players first lose their headquarters and are removed from the AI player manager. The check is
 * subscribed only when no tutorial is active, the scenario allows bankruptcy, and the actor's
 * money is not infinite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BankruptcyAgent : ActorComponent
    {
        public Stat bankruptcyStat;

        [GameDataObjectProperty(typeof(AuctionDefinition))]
        public AuctionDefinition assetsAuction;

        /// <summary>
        /// With no auction asset configured, only the stat and the event from OnMonthEnd take
        /// effect.
        /// </summary>
        private void StartBankruptcyAuction()
        {
            if(assetsAuction != null)
            {
                if(actor is AiPlayer ai)
                {
                    if(ai.hqBuilt)
                    {
                        // The HQ is removed from the building list before demolition, so it is not
                        // among the buildings auctioned below.
                        ai.buildings.Remove(ai.hq);
                        ai.hq.OnDemolish(actor);
                    }
                    ManagerBehaviour<AiPlayerManager>.instance.RemovePlayer(ai);
                }

                BankruptcyRewardGenerator rewardGenerator = assetsAuction.GetRewardGenerator<BankruptcyRewardGenerator>();
                // The generator keeps its lists between uses, so it is reset first to drop the
                // buildings and regions of an earlier bankruptcy.
                rewardGenerator.ResetGenerator();
                rewardGenerator.AddBuildings(actor.buildings);
                rewardGenerator.SetAuctioner(actor);
                // Only regions where the actor holds the full permit go to auction.
                foreach (Region r in ManagerBehaviour<RegionManager>.instance.regions)
                {
                    if (ManagerBehaviour<PermitManager>.instance.OwnsPermitForRegion(actor, r, ManagerBehaviour<PermitManager>.instance.fullPermit))
                    {
                        rewardGenerator.AddRegion(r);
                    }
                }
                Auction bankruptcyAuction = assetsAuction.GenerateAuction(actor, rewardGenerator.GenerateReward());

                ManagerBehaviour<AuctionsManager>.instance.EnqueueAuction(bankruptcyAuction);
            }
        }

        private void OnMonthEnd(GameDate gd)
        {
            // Checked only at month end, so a dip below zero that recovers within the month does
            // not count. A balance of exactly zero is not bankrupt.
            if (ManagerBehaviour<MoneyManager>.instance.GetBalance(actor.Get<IMoneyAgent>()) < 0.0)
            {
                bankruptcyStat?.SetValue(1f);
                ManagerBehaviour<EventDispatcher>.instance.DispatchEvent<BankruptEvent>(new BankruptEvent
                {
                    actor = actor
                });
                StartBankruptcyAuction();
            }
        }

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            IMoneyAgent moneyAgent = actor.Get<IMoneyAgent>();
            // Missing scenarioParameters count as bankruptcy enabled.
            if (((!ManagerBehaviour<TutorialManager>.instance.isTutorialActive && (ManagerBehaviour<ScenarioManager>.instance.scenarioParameters?.bankruptcy ?? true))
                && !moneyAgent.infiniteMoney))
            {
                ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
            }
        }
    }
}
