/*
 * Drives the warehouse building panel. For the chosen operation, push or pull, it turns the
 * warehouse's clients and their predicted recurring transports into WarehouseDispatchViewModel
 * rows. It groups the rows into fixed categories by building tag and offers bulk enable, bulk
 * disable and pull-mode selection. Rows come from a pool and are reused by position between
 * updates; any extra rows are recycled. Reading dispatches or dispatchCategories recomputes the
 * rows, and dispatchCount and enabledDispatchCount are only current after such a read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [LocalizedType]
    public class WarehouseUIViewModel : BuildingPanelModuleViewModel
    {
        [Serializable]
        [LocalizedType]
        public class AWHPullModeOption
        {
            public string name;
            public string tooltip;
            [FormerlySerializedAs("state")]
            public Warehouse.AwhPullMode mode;
        }

        private const int VIEW_MODEL_POOL_CAPACITY = 100;

        private readonly List<WarehouseDispatchViewModel> _dispatches = new List<WarehouseDispatchViewModel>();

        private readonly Pool<WarehouseDispatchViewModel> _viewModelPool =
            new Pool<WarehouseDispatchViewModel>(VIEW_MODEL_POOL_CAPACITY, null);

        private readonly List<WarehouseDispatchCategoryViewModel> _dispatchCategories =
            new List<WarehouseDispatchCategoryViewModel>();

        private readonly Dictionary<DispatchCategoryType, WarehouseDispatchCategoryViewModel> _dispatchCategoriesByType =
            new Dictionary<DispatchCategoryType, WarehouseDispatchCategoryViewModel>();

        private LazyComponentRef<Warehouse> _warehouse;

        /// <summary>
        /// Null when no building is set; otherwise the component lookup is cached.
        /// </summary>
        public Warehouse warehouse => building ? _warehouse.Get(building) : null;

        [FormerlySerializedAs("_dispatchType")]
        public Warehouse.Operation dispatchType;
        public List<WarehouseDispatchViewModel> dispatches => UpdateDispatches();
        public int dispatchCount { get; private set; }
        public int enabledDispatchCount { get; private set; }
        public bool hasDispatches => dispatchCount > 0;

        /// <summary>
        /// The warehouse's pull mode as an int, or 0 with no warehouse. It indexes
        /// awhPullModeOptions, so that array needs an entry at every mode value, ordered by value.
        /// </summary>
        public int awhPullMode => (int?) warehouse?.awhPullMode ?? 0;
        public string awhPullModeName => awhPullModeOptions[awhPullMode].name;
        public string awhPullModeTooltip => awhPullModeOptions[awhPullMode].tooltip;
        public AWHPullModeOption[] awhPullModeOptions;

        public List<WarehouseDispatchCategoryViewModel> dispatchCategories => UpdateDispatchCategories();

        public List<WarehouseDispatchCategoryViewModel> UpdateDispatchCategories()
        {
            // Rows are rebuilt first, so every read of dispatchCategories also refreshes
            // dispatchCount.
            var dispatches = UpdateDispatches();

            // Categories are created once and then kept, so their expanded flags survive updates.
            // The list order sets the display order, and the dictionary gives lookup by type.
            if (_dispatchCategories.Count == 0)
            {
                _dispatchCategories.Add(new WarehouseDispatchCategoryViewModel(DispatchCategoryType.DispatchesWithIssues));
                _dispatchCategories.Add(new WarehouseDispatchCategoryViewModel(DispatchCategoryType.Farms));
                _dispatchCategories.Add(new WarehouseDispatchCategoryViewModel(DispatchCategoryType.Factories));
                _dispatchCategories.Add(new WarehouseDispatchCategoryViewModel(DispatchCategoryType.Pollution));
                _dispatchCategories.Add(new WarehouseDispatchCategoryViewModel(DispatchCategoryType.Shops));
                _dispatchCategories.Add(new WarehouseDispatchCategoryViewModel(DispatchCategoryType.Gatherers));

                foreach (var category in _dispatchCategories)
                {
                    _dispatchCategoriesByType.Add(category.categoryType, category);
                }
            }

            //Clear Lists
            foreach (var category in _dispatchCategories)
            {
                // Only the contents are cleared; the category objects and their expanded flags
                // remain.
                category.dispatches.Clear();
            }

            //Assign dispatches to their categories
            foreach (var dispatch in dispatches)
            {
                // Tag checks run in this order, so a building tagged both shop and farm lands in
                // Shops. A building with none of the four tags falls through to Gatherers.
                if (dispatch.targetBuilding.HasTag(BuildingTag.ShopTag))
                {
                    AddDispatchToCategory(dispatch, DispatchCategoryType.Shops);
                    continue;
                }

                if (dispatch.targetBuilding.HasTag(BuildingTag.FarmTag))
                {
                    AddDispatchToCategory(dispatch, DispatchCategoryType.Farms);
                    continue;
                }

                if (dispatch.targetBuilding.HasTag(BuildingTag.FactoryTag))
                {
                    AddDispatchToCategory(dispatch, DispatchCategoryType.Factories);
                    continue;
                }

                if (dispatch.targetBuilding.HasTag(BuildingTag.PollutionManagementTag))
                {
                    AddDispatchToCategory(dispatch, DispatchCategoryType.Pollution);
                    continue;
                }

                AddDispatchToCategory(dispatch, DispatchCategoryType.Gatherers); //This maps everything else, it should be last
            }

            return _dispatchCategories;
        }

        private void AddDispatchToCategory(WarehouseDispatchViewModel dispatch, DispatchCategoryType category)
        {
            // Every type passed here was added to the dictionary when the categories were created.
            _dispatchCategoriesByType[category].dispatches.Add(dispatch);
        }

        private void OnEnable()
        {
            // Reading dispatchCategories rebuilds the categories, then every one is opened each
            // time the component is enabled.
            foreach (var category in dispatchCategories)
            {
                category.expanded = true;
            }
        }

        public List<WarehouseDispatchViewModel> UpdateDispatches()
        {
            // With no building, or a building the user has switched off, all rows go back to the
            // pool and an empty list is returned.
            if (!building || !building.IsStateFlagSet(BuildingStateFlags.UserEnabled))
            {
                foreach (var dispatch in _dispatches)
                {
                    _viewModelPool.Recycle(dispatch);
                }
                
                _dispatches.Clear();
                return _dispatches;
            }

            // The client list is rented from ListPool, filtered in place from the end, and
            // returned once the loop ends.
            var clients = warehouse.GetClients(dispatchType);
            
            // Filter clients to the ones we care about
            for (var i = clients.Count - 1; i >= 0; i--)
            {
                // Pull keeps every client; push keeps only clients whose warehouse is this one.
                if (!IsTargetingWarehouse(clients[i]))
                {
                    clients.RemoveAt(i);
                }
            }

            dispatchCount = 0;
            enabledDispatchCount = 0;
            foreach (var client in clients)
            {
                // In push mode, clients with automatic warehouse push turned off produce no rows.
                if (dispatchType == Warehouse.Operation.PUSH && !client.autoWarehousePush)
                {
                    continue;
                }

                var warehouseHasPath = client.transport.TryGetPath(warehouse.logistics, ConnectivityNetworks.Road, out var path);
                // Uses the road path's tile count when a path exists; otherwise the straight tile
                // distance, rounded, so 7.6 becomes 8.
                var distance = warehouseHasPath
                                   ? path.Count
                                   : Mathf.RoundToInt(
                                       (float)Tile.Distance(client.building.transform.position, building.transform.position)
                                   );

                // A rented list per client, filled by the matching predictor and returned after
                // its rows are written.
                var predictedRecurringTransports = ListPool<PredictedRecurringTransport>.Get();
                if (dispatchType == Warehouse.Operation.PUSH)
                {
                    if (client is IWarehousePushPredictor push)
                    {
                        push.GetPredictedPush(predictedRecurringTransports);
                    }
                }
                else //Pull
                {
                    if (client is IWarehousePullPredictor pull)
                    {
                        pull.GetPredictedPull(predictedRecurringTransports);
                    }
                }

                foreach (var predictedRecurringTransport in predictedRecurringTransports)
                {
                    // Reuses the row already at this position, or takes a fresh one from the pool
                    // when the list is shorter.
                    var viewModel = dispatchCount < _dispatches.Count
                                        ? _dispatches[dispatchCount]
                                        : _viewModelPool.Get(16);
                    viewModel.SetTarget(client.building);
                    viewModel.warehouse = warehouse;
                    viewModel.dispatchType = dispatchType;
                    viewModel.product = predictedRecurringTransport.definition;
                    viewModel.estimatedAmount = predictedRecurringTransport.amount;
                    viewModel.estimatedDays = Mathf.RoundToInt(predictedRecurringTransport.daysInterval);
                    viewModel.destination = dispatchType == Warehouse.Operation.PUSH ? building : client.building;
                    viewModel.distance = distance;
                    // A distance of zero or less, such as a client on the warehouse's own tile,
                    // costs nothing.
                    viewModel.dispatchCost = distance <= 0
                                                 ? 0
                                                 : client.GetPredictedVehicleDispatchCost(
                                                     ConnectivityNetworks.Road, warehouse.logistics
                                                 );
                    dispatchCount++;
                    // The enabled count follows the client's automatic push flag, in both push and
                    // pull mode.
                    if (client.autoWarehousePush)
                    {
                        enabledDispatchCount++;
                    }

                    // True only for a row taken from the pool. For example, with 3 rows and
                    // dispatchCount rising from 3 to 4, the new row is appended.
                    if (dispatchCount > _dispatches.Count)
                    {
                        _dispatches.Add(viewModel);
                    }
                }

                ListPool<PredictedRecurringTransport>.Return(predictedRecurringTransports);
            }

            ListPool<IWarehouseClient>.Return(clients);

            // Recycles rows left over from a longer earlier list. For example, with 5 rows before
            // and 3 now, indices 4 and 3 go back to the pool.
            for (var i = _dispatches.Count - 1; i >= dispatchCount; i--)
            {
                _viewModelPool.Recycle(_dispatches[i]);
                _dispatches.RemoveAt(i);
            }

            return _dispatches;
        }

        public void EnableAll()
        {
            UpdateAll(true);
        }

        public void DisableAll()
        {
            UpdateAll(false);
            // Only disabling raises the toggle event, after every operation has been updated;
            // EnableAll raises none.
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new ToggleDispatchEvent(true));
        }

        bool IsTargetingWarehouse(IWarehouseClient client)
        {
            if (dispatchType == Warehouse.Operation.PULL)
            {
                return true;
            }
            else
            {
                return client.warehouse == warehouse;
            }
        }

        /// <summary>
        /// Applies the same client filter as UpdateDispatches, but without the push-flag skip, and
        /// sets the operation for every predicted product of every kept client.
        /// </summary>
        private void UpdateAll(bool enabled)
        {
            var clients = warehouse.GetClients(dispatchType);
            foreach (var client in clients)
            {
                if (!IsTargetingWarehouse(client))
                {
                    continue;
                }

                var predictedRecurringTransports = ListPool<PredictedRecurringTransport>.Get();
                if (dispatchType == Warehouse.Operation.PUSH)
                {
                    if (client is IWarehousePushPredictor push)
                    {
                        push.GetPredictedPush(predictedRecurringTransports);
                    }
                }
                else //Pull
                {
                    if (client is IWarehousePullPredictor pull)
                    {
                        pull.GetPredictedPull(predictedRecurringTransports);
                    }
                }

                foreach (var predictedRecurringTransport in predictedRecurringTransports)
                {
                    warehouse.UpdateOperation(client.building, predictedRecurringTransport.definition, dispatchType, enabled);
                }

                ListPool<PredictedRecurringTransport>.Return(predictedRecurringTransports);
            }

            ListPool<IWarehouseClient>.Return(clients);
        }

        public void OnAwhPullModeSelect(Warehouse.AwhPullMode mode)
        {
            // Does nothing when there is no warehouse.
            warehouse?.SetAwhPullMode(mode);
        }
    }
}
