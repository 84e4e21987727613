/*
 * Tracks product deliveries to settlements for delivery objectives. Each event has one
 * EventDeliveryData entry, identified by the delivering actor, the settlement and the event data.
 * InitializeChecker subscribes to the delivery target on each settlement's regional building, and
 * its put, reserve and release callbacks update per-target delivery and reservation counters.
 * Entries are registered with that target when created and removed on cleanup, which also clears
 * delivery origins. An event completes once every target is fully delivered and no reservation
 * remains. The entry list is saved, and re-registered on load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class WorldEventObjectiveCheckerSettlementDelivery : WorldEventObjectiveCheckerBase
    {
        /// <summary>
        /// Saved directly as a list. In each entry, deliveries and reservations run in step with
        /// objective.productTargets.
        /// </summary>
        [SavegameSerialized] private List<EventDeliveryData> _deliveryData = new List<EventDeliveryData>();

        public override Type GetSupportedEventObjectiveType()
        {
            return typeof(SettlementDeliveryDynamicEventObjective);
        }

        public override void InitializeChecker(bool isLoadedFromSavegame)
        {
            foreach (var settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
            {
                // The ?. only guards a missing regional building. A settlement whose building
                // lacks the component logs an error and gets no subscriptions.
                var target = settlement.region.regionalBuilding?.GetComponent<SettlementDeliveryEventTarget>();
                if (target)
                {
                    target.onStoragePut += OnTargetStoragePut;
                    target.onStorageReserved += OnTargetStorageReserved;
                    target.onStorageReservationReleased += OnTargetStorageReservationReleased;
                }
                else
                {
                    Debug.LogError($"Failed to aquire delivery target for settlement {settlement}", this);
                }
            }

            // Saved entries are re-registered with their targets here, because
            // InitializeEventState returns early for events that already have an entry.
            if (isLoadedFromSavegame)
            {
                foreach (var deliveryData in _deliveryData)
                {
                    AddDeliveryData(deliveryData);
                }
            }
        }

        protected override void InitializeEventState(DynamicWorldEvent dynamicEvent)
        {
            foreach (var deliveryData in _deliveryData)
            {
                // An existing entry for the event, such as one restored from a save, stops
                // initialisation, so its counters are not reset.
                if (deliveryData.IsEventAssociated(dynamicEvent))
                {
                    return;
                }
            }

            var appliedData = new EventDeliveryData
            {
                deliverer = dynamicEvent.actor,
                settlemenet = dynamicEvent.region.settlement,
                data = dynamicEvent.GetData<DynamicWorldEventData>(),
            };

            // objective is read through data, so data must be set before the arrays are sized.
            // Both arrays start at all zeros.
            appliedData.deliveries = new int[appliedData.objective.productTargets.Length];
            appliedData.reservations = new int[appliedData.objective.productTargets.Length];
            AddDeliveryData(appliedData);
            _deliveryData.Add(appliedData);
        }

        /// <summary>
        /// Registers the entry with the delivery target on its settlement's regional building, when
        /// that building has the component.
        /// </summary>
        private void AddDeliveryData(EventDeliveryData data)
        {
            var target = data.settlemenet.region.regionalBuilding.GetComponent<SettlementDeliveryEventTarget>();
            if (target)
            {
                target.AddDeliveryData(data);
            }
        }

        protected override void CleanupEventState(DynamicWorldEvent dynamicEvent)
        {
            // Removes only the first associated entry and unregisters it from its target. A
            // missing entry is logged only after the origin cleanup below has still run.
            bool found = false;
            for (int idx = 0; idx < _deliveryData.Count; idx++)
            {
                var data = _deliveryData[idx];
                if (data.IsEventAssociated(dynamicEvent))
                {
                    var target = data.settlemenet.region.regionalBuilding.GetComponent<SettlementDeliveryEventTarget>();
                    if (target)
                    {
                        target.RemoveDeliveryData(data);
                    }

                    _deliveryData.RemoveAt(idx);
                    found = true;
                    break;
                }
            }

            var productTargets = dynamicEvent.GetObjective<SettlementDeliveryDynamicEventObjective>().productTargets;
            // For each product definition that any of the objective's targets accepts, delivery
            // origins are cleared once for the event's actor at the region's regional building.
            foreach (ProductDefinition productDefinition in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
            {
                foreach (var productTarget in productTargets)
                {
                    if (productTarget.productFilter.FilterProduct(productDefinition))
                    {
                        CustomDeliveryHelper.ClearOrigins(dynamicEvent.region.regionalBuilding.logistics, productDefinition, dynamicEvent.actor);
                        break;
                    }
                }
            }

            if (!found)
            {
                Debug.LogError($"Failed to cleanup up dynamic event state for {dynamicEvent}", this);
            }
        }

        /// <summary>
        /// Finds the target with == in the entry's target array and returns its delivered count. An
        /// unknown event or target gives 0.
        /// </summary>
        public int GetDeliveries(DynamicWorldEvent dynamicWorldEvent, ObjectiveProductTarget productTarget)
        {
            // The entry associated with this event is used, whatever its product.
            var deliveryData = _deliveryData.Find(data => data.IsEventAssociated(dynamicWorldEvent));
            if (deliveryData != null)
            {
                for (int targetIdx = 0; targetIdx < deliveryData.objective.productTargets.Length; ++targetIdx)
                {
                    if (deliveryData.objective.productTargets[targetIdx] == productTarget)
                    {
                        return deliveryData.deliveries[targetIdx];
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Sums the remaining amount over all targets that accept the product: amount minus
        /// deliveries, and minus reservations unless ignoreReservations is set. Example: a target
        /// of 50 with 20 delivered and 10 reserved gives 20, or 30 when reservations are ignored. A
        /// null definition gives 0.
        /// </summary>
        public int NeededProductAmount(DynamicWorldEvent dynamicWorldEvent, ProductDefinition definition, bool ignoreReservations = false)
        {
            if (definition == null)
            {
                return 0;
            }

            // The entry is found by actor, settlement and product rather than by the event's data.
            var productData = GetDeliveryData(dynamicWorldEvent.actor, dynamicWorldEvent.region.settlement, definition);
            if (productData != null)
            {
                int neededAmount = 0;
                for (int idx = 0; idx < productData.objective.productTargets.Length; ++idx)
                {
                    if (productData.objective.productTargets[idx].productFilter.FilterProduct(definition))
                    {
                        neededAmount += productData.objective.productTargets[idx].amount - productData.deliveries[idx];
                        if (!ignoreReservations)
                        {
                            neededAmount -= productData.reservations[idx];
                        }
                    }
                }

                return neededAmount;
            }

            return 0;
        }

        private void OnTargetStorageReserved(ProductDefinition definition, int amount, IActor actor, SettlementBase settlement)
        {
            var productData = GetDeliveryData(actor, settlement, definition);
            if (productData != null)
            {
                for (int idx = 0; idx < productData.objective.productTargets.Length; ++idx)
                {
                    var productTarget = productData.objective.productTargets[idx];
                    // A reservation goes to the first matching target with room for the whole
                    // amount. For example, a target of 50 with 30 delivered and 15 reserved has
                    // room for 5, so a reservation of 10 skips it. If no target fits, nothing is
                    // recorded.
                    if (productTarget.productFilter.FilterProduct(definition) && productTarget.amount - (productData.reservations[idx] + productData.deliveries[idx]) >= amount)
                    {
                        productData.reservations[idx] += amount;
                        break;
                    }
                }
            }
        }

        private void OnTargetStoragePut(ProductDefinition definition, int amount, IActor actor, SettlementBase settlement)
        {
            var productData = GetDeliveryData(actor, settlement, definition);
            if (productData != null)
            {
                for (int idx = 0; idx < productData.objective.productTargets.Length; ++idx)
                {
                    var productTarget = productData.objective.productTargets[idx];
                    // Room here ignores reservations: a target of 50 with 45 delivered takes 5 but
                    // not 6, and an amount that fits no target is not counted. A put never lowers
                    // reservations; only a release does that.
                    if (productTarget.productFilter.FilterProduct(definition) && productTarget.amount - productData.deliveries[idx] >= amount)
                    {
                        productData.deliveries[idx] += amount;
                        break;
                    }
                }

                CheckIfComplete(productData);
            }
        }

        private void OnTargetStorageReservationReleased(ProductDefinition definition, int amount, IActor actor, SettlementBase settlement)
        {
            var productData = GetDeliveryData(actor, settlement, definition);
            if (productData != null)
            {
                for (int idx = 0; idx < productData.objective.productTargets.Length; ++idx)
                {
                    // Releases from the first matching target that holds at least the amount.
                    // Completion is checked afterwards because open reservations are one thing
                    // that can hold it back.
                    if (productData.objective.productTargets[idx].productFilter.FilterProduct(definition) && productData.reservations[idx] >= amount)
                    {
                        productData.reservations[idx] -= amount;
                        break;
                    }
                }

                CheckIfComplete(productData);
            }
        }

        private void CheckIfComplete(EventDeliveryData data)
        {
            if (data != null)
            {
                for (int idx = 0; idx < data.objective.productTargets.Length; ++idx)
                {
                    // Any target that is still short of its amount, or still holds reservations,
                    // keeps the event open.
                    if (data.deliveries[idx] < data.objective.productTargets[idx].amount || data.reservations[idx] > 0)
                    {
                        return;
                    }
                }

                // Completes every associated event whose actor, settlement and data match the
                // entry.
                foreach (var dynamicWorldEvent in _associatedEvents)
                {
                    if (data.IsEventAssociated(dynamicWorldEvent))
                    {
                        dynamicWorldEvent.SetCompleted();
                    }
                }
            }
        }

        /// <summary>
        /// Entries are checked in list order and the first match wins. Without a definition, any
        /// entry for the actor and settlement is returned.
        /// </summary>
        private EventDeliveryData GetDeliveryData(IActor deliverer, SettlementBase settlement, ProductDefinition definition = null)
        {
            for (int idx = 0; idx < _deliveryData.Count; ++idx)
            {
                var data = _deliveryData[idx];
                if (data.deliverer == deliverer && data.settlemenet == settlement)
                {
                    if (definition == null || data.IsProductAssociated(definition))
                    {
                        return data;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// objective casts data.objective, so the data must hold a
        /// SettlementDeliveryDynamicEventObjective or the cast throws. deliveries and reservations
        /// are indexed like its productTargets.
        /// </summary>
        [SavegameSpecialSerialized]
        public class EventDeliveryData
        {
            [SavegameSerialized] public IActor deliverer;
            [SavegameSerialized] public SettlementBase settlemenet;
            [SavegameSerialized] public int[] deliveries;
            [SavegameSerialized] public int[] reservations;
            [SavegameSerialized (isGameDataEntity = true)] public DynamicWorldEventData data;

            public SettlementDeliveryDynamicEventObjective objective => (SettlementDeliveryDynamicEventObjective)data.objective;

            public bool IsProductAssociated(ProductDefinition definition)
            {
                foreach (var productTarget in objective.productTargets)
                {
                    if (productTarget.productFilter.FilterProduct(definition))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// An entry's identity is the actor, the settlement of the event's region and the event
            /// data together. Two events that share all three map to the same entry.
            /// </summary>
            public bool IsEventAssociated(WorldEventBase dynamicEvent)
            {
                return deliverer == dynamicEvent.actor && settlemenet == dynamicEvent.region.settlement && data == dynamicEvent.data;
            }
        }
    }
}
