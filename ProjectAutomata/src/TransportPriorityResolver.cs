/*
 * Decides whether one way of moving a product out of a building (manual providers, the auto
 * warehouse or product distributor, or the logistic network) must wait because a higher-priority
 * way still has demand for that product. The priority order comes from the owner's override or the
 * global game option. It is stored as a list, rebuilt when the building is created and whenever
 * game options are applied. IsTransportBlocked walks the list from the requested type back toward
 * the front and asks each earlier type whether it currently has work for the product. Until the
 * first rebuild the list is empty, so nothing is blocked.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    public class TransportPriorityResolver : BuildingBehaviour, IBuildingCreatedCallbackReceiver
    {
        public enum TransportType
        {
            MANUAL,
            AUTO,
            LOGISTIC
        }

        /// <summary>
        /// Filled once in Awake with every IManualProductProvider component on this object; each
        /// one is asked in CheckManual.
        /// </summary>
        private List<IManualProductProvider> _manualProductProviders;
        private LazyComponentRef<Warehouse> _warehouse;
        private LazyComponentRef<ProductDistributor> _distributor;
        private LazyComponentRef<LogisticNetworkEndpoint> _logisticEndpoint;
        /// <summary>
        /// Rebuilt in place by UpdateTransportOrder; index 0 is the highest priority.
        /// </summary>
        private List<TransportType> _transportOrder = new List<TransportType>();

        private Warehouse warehouse => _warehouse.Get(this);
        private ProductDistributor distributor => _distributor.Get(this);
        private LogisticNetworkEndpoint logisticEndpoint => _logisticEndpoint.Get(this);

        /// <summary>
        /// Scratch buffer reused by CheckWarehouse so that each check does not allocate a new list;
        /// it is cleared before each use.
        /// </summary>
        private List<IWarehouseClient> _warehouseClients = new List<IWarehouseClient>();

        private void Awake()
        {
            _manualProductProviders = new List<IManualProductProvider>();
            GetComponents(_manualProductProviders);
            // The handler is removed in OnDestroy so that the static event does not keep calling a
            // destroyed component.
            GameOptions.GameOptionsApplied += UpdateTransportOrder;
        }

        private void OnDestroy()
        {
            GameOptions.GameOptionsApplied -= UpdateTransportOrder;
        }

        /// <summary>
        /// Returns true if any type ranked before the given one has pending demand for the product.
        /// Example: with order LOGISTIC, MANUAL, AUTO and type AUTO, the index is 2, so MANUAL and
        /// then LOGISTIC are checked. A type at index 0, or one missing from the list (IndexOf
        /// gives -1), runs no loop and returns false.
        /// </summary>
        public bool IsTransportBlocked(ProductDefinition product, TransportType type)
        {
            int typeIndex = _transportOrder.IndexOf(type);

            for (int i = typeIndex - 1; i >= 0; i--)
            {
                if (CheckTransportType(product, _transportOrder[i]))
                    return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool CheckTransportType(ProductDefinition product, TransportType type)
        {
            switch (type)
            {
                case TransportType.MANUAL:
                    return CheckManual(product);
                case TransportType.AUTO:
                    return CheckAuto(product);
                case TransportType.LOGISTIC:
                    return CheckLogistic(product);
                default:
                    return false;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool CheckManual(ProductDefinition product)
        {
            foreach (var provider in _manualProductProviders)
            {
                if (!provider.AllConsumersSatisfied(product))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// If the building has a warehouse, only the warehouse is checked and any distributor is
        /// ignored; the distributor is used only when there is no warehouse.
        /// </summary>
        private bool CheckAuto(ProductDefinition product)
        {
            if (warehouse)
                return CheckWarehouse(product);

            return distributor && CheckProductDistributor(product);
        }

        /// <summary>
        /// Reports demand if some user-enabled pull client of the warehouse needs this product, the
        /// warehouse accepts the pull under transport-priority validation, and the client's needed
        /// amount for the owner is above zero.
        /// </summary>
        private bool CheckWarehouse(ProductDefinition product)
        {
            _warehouseClients.Clear();
            warehouse.GetClients(Warehouse.Operation.PULL, _warehouseClients);

            foreach (var client in _warehouseClients)
            {
                if (!client.building.IsStateFlagSet(BuildingStateFlags.UserEnabled))
                    continue;

                foreach (var need in client.GetNeededProducts())
                {
                    if (need.definition != product)
                        continue;

                    if (!warehouse.AcceptsPull(client.building, need.definition,
                            Warehouse.AutoWhOperationValidation.USE_TRANSPORT_PRIORITY))
                        continue;

                    if (client.CountNeededAmount(need.definition, building.GetOwner()) <= 0)
                        continue;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reports demand if the distributor handles the product and some user-enabled target in
        /// range has a current recipe using it that still needs distribution.
        /// </summary>
        private bool CheckProductDistributor(ProductDefinition product)
        {
            if (!distributor.distributedProducts.Contains(product))
                return false;

            // The list comes from a pool and is returned on both exit paths below, so any new
            // return path must also return it.
            var pooledTargets = distributor.GetTargetsWithinRange();

            foreach (var target in pooledTargets)
            {
                if (!target.currentRecipe || !target.building.IsStateFlagSet(BuildingStateFlags.UserEnabled))
                    continue;

                foreach (var ingredient in target.currentRecipe.ingredients)
                {
                    if (ingredient.definition != product)
                        continue;

                    if (!distributor.NeedsToDistribute(ingredient.definition, target))
                        continue;

                    ListPool<RecipeUser>.Return(pooledTargets);
                    return true;
                }
            }

            ListPool<RecipeUser>.Return(pooledTargets);
            return false;
        }

        private bool CheckLogistic(ProductDefinition product)
        {
            // Only counts when an endpoint exists, pulling is not disabled on it, and the owner's
            // logistic network says it is serving a request for this product.
            return logisticEndpoint
                   && !logisticEndpoint.isPullDisabled
                   && building.GetOwner().logisticNetwork.IsEndpointServingAnyRequest(logisticEndpoint, product);
        }

        private void UpdateTransportOrder()
        {
            // If the priority matches none of the cases below, the list stays empty and
            // IsTransportBlocked returns false for every type.
            _transportOrder.Clear();

            switch (GetTransportPriority())
            {
                case TransportPriority.MAN_LN_AWH:
                    _transportOrder.Add(TransportType.MANUAL);
                    _transportOrder.Add(TransportType.LOGISTIC);
                    _transportOrder.Add(TransportType.AUTO);
                    break;
                case TransportPriority.MAN_AWH_LN:
                    _transportOrder.Add(TransportType.MANUAL);
                    _transportOrder.Add(TransportType.AUTO);
                    _transportOrder.Add(TransportType.LOGISTIC);
                    break;
                case TransportPriority.LN_MAN_AWH:
                    _transportOrder.Add(TransportType.LOGISTIC);
                    _transportOrder.Add(TransportType.MANUAL);
                    _transportOrder.Add(TransportType.AUTO);
                    break;
                case TransportPriority.LN_AWH_MAN:
                    _transportOrder.Add(TransportType.LOGISTIC);
                    _transportOrder.Add(TransportType.AUTO);
                    _transportOrder.Add(TransportType.MANUAL);
                    break;
                case TransportPriority.AWH_MAN_LN:
                    _transportOrder.Add(TransportType.AUTO);
                    _transportOrder.Add(TransportType.MANUAL);
                    _transportOrder.Add(TransportType.LOGISTIC);
                    break;
                case TransportPriority.AWH_LN_MAN:
                    _transportOrder.Add(TransportType.AUTO);
                    _transportOrder.Add(TransportType.LOGISTIC);
                    _transportOrder.Add(TransportType.MANUAL);
                    break;
            }
        }

        private TransportPriority GetTransportPriority()
        {
            // A priority override found on the owning actor takes precedence; if there is none,
            // the global game option is used.
            var providedByThisActor = building.GetOwner().Get<ITransportPriorityOverride>();

            return providedByThisActor?.GetTransportPriority() ?? GameOptions.transportPriority;
        }

        public void OnCreated(Building building)
        {
            UpdateTransportOrder();
        }
    }
}
