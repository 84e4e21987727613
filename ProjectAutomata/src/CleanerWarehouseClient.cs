/*
 * Supplies a pollution-management building as a warehouse client that can only pull, never push.
 * Its needed products, its readiness and its pull predictions all come from that building's
 * product list and cleaning state. The per-ingredient need goes through the shared base helper
 * together with the savegame-stored cycle count.
 */
using System.Collections.Generic;

using UnityEngine;

namespace ProjectAutomata
{
    public class CleanerWarehouseClient : WarehouseClientBase, IWarehousePullPredictor
    {
        [SerializeField]
        [SavegameSerialized]
        private int _cycles = 2;

        private LazyComponentRef<PollutionManagementBuilding> _pollutionManagement;

        public override int cycles
        {
            get { return _cycles; }
            set { _cycles = value; }
        }

        public override bool canPush
        {
            get { return false; }
        }

        public override bool canPull
        {
            get { return true; }
        }

        public PollutionManagementBuilding pollutionManagement => _pollutionManagement.Get(this);

        /// <summary>
        /// Counts as having everything whenever the building reports it is cleaning, whatever its
        /// stock.
        /// </summary>
        public override bool hasAllNeededProducts => pollutionManagement.IsCleaning;

        public override ReadOnlyList<Product> GetNeededProducts()
        {
            return new ReadOnlyList<Product>(pollutionManagement.products.entries);
        }

        public override int CountNeededAmount(ProductDefinition ingredient, IActor actor)
        {
            // The building's listed count of this ingredient goes to the base helper along with
            // infiniteCycles and cycles.
            return CountNeededAmountCommon(ingredient, pollutionManagement.products.Count(ingredient), infiniteCycles, cycles, false);
        }

        public override void WriteMySettingsTo(object other)
        {
            ((CleanerWarehouseClient)other).cycles = cycles;
            base.WriteMySettingsTo(other);
        }

        public List<PredictedRecurringTransport> GetPredictedPull(List<PredictedRecurringTransport> preAlloc = null)
        {
            // Reuses the caller's list or takes a pooled one, then appends to it without clearing.
            ListPool<PredictedRecurringTransport>.GetIfNull(ref preAlloc);

            foreach (Product resource in pollutionManagement.products.entries)
            {
                // One entry per listed product; a product listed at 5 becomes 5 units every
                // daysToCleanup days.
                preAlloc.Add(new PredictedRecurringTransport { amount = resource.amount, daysInterval = pollutionManagement.daysToCleanup, definition = resource.definition });
            }

            return preAlloc;
        }
    }
}
