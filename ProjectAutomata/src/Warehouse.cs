/*
 * Decides which nearby buildings a warehouse automatically supplies (pull) or takes products from
 * (push). Clients reported by the BuildingDiscoverer go into a pull list sorted by the pull mode,
 * a push list and a list of all clients. A new client gets the AUTO_WH option unless it is in
 * explicit manual mode, or the warehouse belongs to the active player while the auto-warehouse
 * option is off. Disabled pushes and pulls are stored per building and product in two saved key
 * sets, which Accepts reads together with transport priority. A pull mode change, a discoverer
 * update or a client's recipe change rewrites these sets.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    [UnityEngine.RequireComponent(typeof(IProductStorage))]
    public class Warehouse : BuildingBehaviour, IBuildingBuiltCallbackReceiver, IBuildingPanelModuleValidator
    {
        /// <summary>
        /// GetClients and both UpdateOperation overloads treat any value other than PUSH as PULL.
        /// The private UpdateAllOperations throws on such a value instead.
        /// </summary>
        public enum Operation
        {
            PUSH = 0,
            PULL
        }

        [Serializable]
        public enum AwhPullMode
        {
            /// <summary>
            /// EQUALLY leaves client order unchanged and disables no client by default. The other
            /// modes are read by ClientPullComparison, EnableClientPullByDefault and the
            /// distribution loop.
            /// </summary>
            EQUALLY,
            //Расширить сначала магазины
            SHOPS_PLUS,
            //Расширить сначала потребителей помимо магазинов
            USERS_PLUS,
            //Только магазины
            SHOPS_ONLY,
            //Только потребители помимо магазинов
            SHOPS_NO,
            //Всё выключено
            ALL_OFF
        }

        #region Classes

        /// <summary>
        /// Identifies one building/product pair in the disabled sets. It is saved as the building's
        /// mapped id followed by the product name.
        /// </summary>
        [SavegameSpecialSerialized]
        public struct AutoWhOperationKey : IEquatable<AutoWhOperationKey>, ISavegameSerializable
        {
            public Building building;
            public ProductDefinition product;

            public AutoWhOperationKey(Building building, ProductDefinition product)
            {
                this.building = building;
                this.product = product;
            }

            #region ISavegameSerializable implementation

            public void Serialize(System.IO.BinaryWriter writer)
            {
                GuidMapper.instance.Write(writer, building);
                writer.Write(product.name);
            }

            /// <summary>
            /// Reads must follow the order Serialize writes in: building id first, then product.
            /// </summary>
            public void Deserialize(System.IO.BinaryReader reader)
            {
                building = GuidMapper.instance.Read<Building>(reader);
                product = GameData.instance.GetAsset<ProductDefinition>(reader);
            }

            #endregion

            #region IEquatable implementation

            /// <summary>
            /// Compares both fields with ==. Two keys for the same building and product are equal,
            /// so adding the pair twice to a set leaves one entry.
            /// </summary>
            public bool Equals(AutoWhOperationKey other)
            {
                return building == other.building && product == other.product;
            }

            #endregion

            #region Object overrides

            public override bool Equals(object other)
            {
                return other is AutoWhOperationKey && Equals((AutoWhOperationKey) other);
            }

            /// <summary>
            /// Computes ((13 * 7) + b) * 7 + p, which is 637 + 7b + p, and wraps silently on
            /// overflow inside unchecked. Calling it with a null building or product throws.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = 13;
                unchecked
                {
                    hash = (hash * 7) + building.GetHashCode();
                    hash = (hash * 7) + product.GetHashCode();
                }

                return hash;
            }

            #endregion
        }

        [SavegameSpecialSerialized]
        public class AutoWhOperationKeys : SavegameHashSet<AutoWhOperationKey>
        {
            public override void SerializeElement(System.IO.BinaryWriter writer, AutoWhOperationKey element)
            {
                element.Serialize(writer);
            }

            /// <summary>
            /// Always returns true after reading the key.
            /// </summary>
            public override bool DeserializeElement(System.IO.BinaryReader reader, out AutoWhOperationKey key)
            {
                key = new AutoWhOperationKey();
                key.Deserialize(reader);
                return true;
            }
        }

        /// <summary>
        /// USE_TRANSPORT_PRIORITY makes Accepts also refuse pulls of a product whose AUTO transport
        /// is blocked. It has no effect on pushes.
        /// </summary>
        public enum AutoWhOperationValidation
        {
            IGNORE_TRANSPORT_PRIORITY,
            USE_TRANSPORT_PRIORITY
        }

        #endregion

        /// <summary>
        /// Updated only in OnDiscoverableRegistered, where it is set to the count of all clients.
        /// </summary>
        public Stat clientsStat;

        [GameDataObjectProperty(typeof (BuildingTag))]
        public BuildingTag shopTag;

        [GameDataObjectProperty(typeof (BuildingPanelModule))]
        public BuildingPanelModule requestsModule;

        private LazyComponentRef<IProductStorage> _storage;
        private LazyComponentRef<BuildingDiscoverer> _discoverer;
        private LazyComponentRef<TransportPriorityResolver> _transportPriority;

        /// <summary>
        /// A key in this set means pushes of that product from that building are disabled; no key
        /// means they are enabled. _disabledPulls follows the same rule for pulls.
        /// </summary>
        [SavegameSerialized] private AutoWhOperationKeys _disabledPushes = new AutoWhOperationKeys();

        [SavegameSerialized] private AutoWhOperationKeys _disabledPulls = new AutoWhOperationKeys();

        /// <summary>
        /// Set in OnBuilt from the auto-send-to-shop option and changed by SetAwhPullMode.
        /// </summary>
        [SavegameSerialized] private AwhPullMode _awhPullMode;

        /// <summary>
        /// Created once in Awake. AddListener and RemoveListener on every client's RecipeUser use
        /// this same instance.
        /// </summary>
        private UnityEngine.Events.UnityAction<RecipeUser, Recipe, Recipe> _onRecipeChangedDelegate;
        private List<IWarehouseClient> _pushClients;
        /// <summary>
        /// Ordered by ClientPullComparison. It is resorted when the pull mode changes, because the
        /// comparison depends on the mode.
        /// </summary>
        private SortedList<IWarehouseClient> _pullClients;

        /// <summary>
        /// Holds every discovered IWarehouseClient, whether it can push, pull or neither.
        /// </summary>
        List<IWarehouseClient> _clients = new List<IWarehouseClient>();
        
        public AwhPullMode awhPullMode { get { return _awhPullMode; } }
        public IProductStorage storage { get { return _storage.Get(this); } }
        BuildingDiscoverer discoverer { get { return _discoverer.Get(this); } }
        TransportPriorityResolver transportPriority { get { return _transportPriority.Get(this); } }

        public bool IsWithinRange(int tile)
        {
            return discoverer.IsWithinRange(tile);
        }

        #region PullClientsLists accesors

        /// <summary>
        /// Appends without clearing, so a list passed in keeps its earlier items. With null a
        /// pooled list is taken, and the caller returns it to ListPool, as DistributeProducts does.
        /// </summary>
        public List<IWarehouseClient> GetClients(Operation operation,
            List<IWarehouseClient> preAlloc = null)
        {
            ListPool<IWarehouseClient>.GetIfNull(ref preAlloc);

            switch (operation)
            {
                case Operation.PUSH:
                    foreach (var client in _pushClients)
                    {
                        preAlloc.Add(client);
                    }

                    break;
                case Operation.PULL:
                // Pull clients are copied in their sorted order, so shops come first or last
                // depending on the mode.
                default:
                    foreach (var client in _pullClients)
                    {
                        preAlloc.Add(client);
                    }

                    break;
            }

            return preAlloc;
        }
        
        /// <summary>
        /// Возвращает всех потребителей.
        /// </summary>
        /// <param name="preAlloc">List? preAlloc.</param>
        /// <returns>List{IWarehouseClient}.</returns>
        public List<IWarehouseClient> GetClients(
            List<IWarehouseClient> preAlloc = null)
        {
            ListPool<IWarehouseClient>.GetIfNull(ref preAlloc);

            foreach (var client in _clients)
            {
                preAlloc.Add(client);
            }

            return preAlloc;
        }

        #endregion
        
        /// <summary>
        /// Принимает ли <see cref="Warehouse"/> продукт для пуша/пулла.
        /// </summary>
        /// <param name="building">Building.</param>
        /// <param name="product">ProductDefinition.</param>
        /// <param name="operation">Operation.</param>
        /// <param name="usePriority">AutoWhOperationValidation.</param>
        /// <returns>bool.</returns>
        public bool Accepts(Building building, ProductDefinition product, Operation operation,
            AutoWhOperationValidation usePriority = AutoWhOperationValidation.USE_TRANSPORT_PRIORITY)
        {
            // Only a PULL checked with transport priority can be refused by the priority resolver;
            // in every other case the answer depends only on the disabled set. Example: a pull of
            // a product whose AUTO transport is blocked returns false even when the pair is not in
            // _disabledPulls.
            if (operation == Operation.PULL
                && usePriority == AutoWhOperationValidation.USE_TRANSPORT_PRIORITY
                && transportPriority.IsTransportBlocked(product, TransportPriorityResolver.TransportType.AUTO))
            {
                return false;
            }

            var collection = operation == Operation.PUSH ? _disabledPushes : _disabledPulls;
            var key = new AutoWhOperationKey(building, product);

            return !collection.Contains(key);
        }

        /// <summary>
        /// Принимает ли <see cref="Warehouse"/> продукт для пуша.
        /// </summary>
        /// <param name="building">Building.</param>
        /// <param name="product">ProductDefinition.</param>
        /// <param name="usePriority">AutoWhOperationValidation.</param>
        /// <returns>bool.</returns>
        public bool AcceptsPush(Building building, ProductDefinition product,
            AutoWhOperationValidation usePriority = AutoWhOperationValidation.USE_TRANSPORT_PRIORITY)
        {
            return this.Accepts(building, product, Operation.PUSH, usePriority);
        }

        /// <summary>
        /// Принимает ли <see cref="Warehouse"/> продукт для пулла.
        /// </summary>
        /// <param name="building">Building.</param>
        /// <param name="product">ProductDefinition.</param>
        /// <param name="usePriority">AutoWhOperationValidation.</param>
        /// <returns>bool.</returns>
        public bool AcceptsPull(Building building, ProductDefinition product,
            AutoWhOperationValidation usePriority = AutoWhOperationValidation.USE_TRANSPORT_PRIORITY)
        {
            return Accepts(building, product, Operation.PULL, usePriority);
        }

        /// <summary>
        /// Метод для установки режима передачи между <see cref="Warehouse"/> и магазином/потребителем.
        /// </summary>
        /// <param name="newState">AwhPullMode.</param>
        public void SetAwhPullMode(AwhPullMode newState)
        {
            // The list is resorted first, so _pullClients is in the new mode's order before the
            // update. Every pull client's needed products are then reset to the new mode's
            // default, overwriting any earlier entries for those pairs.
            if (_awhPullMode != newState)
            {
                _awhPullMode = newState;
                _pullClients.Sort();
                UpdateAllOperations(Operation.PULL);
            }
        }

        /// <summary>
        /// Метод обновляет все операции между <see cref="Warehouse"/> и потреблителями.
        /// </summary>
        /// <param name="operation">Operation.</param>
        private void UpdateAllOperations(Operation operation)
        {
            switch (operation)
            {
                case Operation.PUSH:
                    foreach (var client in _pushClients)
                    {
                        UpdateAllOperations(client, operation);
                    }

                    break;
                case Operation.PULL:
                    foreach (var client in _pullClients)
                    {
                        UpdateAllOperations(client, operation);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException("operation");
            }
        }
        
        /// <summary>
        /// Обновляет режим доставки потребителя.
        /// </summary>
        /// <param name="client">IWarehouseClient.</param>
        /// <param name="operation">Operation.</param>
        public void UpdateAllOperations(IWarehouseClient client, Operation operation)
        {
            // Every needed product of the client is set to the mode's default. The PUSH default is
            // always enabled, so for pushes this removes those keys from the disabled set.
            foreach (var product in client.GetNeededProducts())
            {
                UpdateOperation(client.building, product.definition, operation,
                    EnableClientPullByDefault(client, operation));
            }
        }

        /// <summary>
        /// Обновляет режим доставки опреированного продукта.
        /// </summary>
        /// <param name="building">Building.</param>
        /// <param name="product">ProductDefinition.</param>
        /// <param name="operation">Operation.</param>
        /// <param name="enabled">bool.</param>
        public void UpdateOperation(Building building, ProductDefinition product, Operation operation, bool enabled)
        {
            // Writes to the underlying hashSet directly. HashSet ignores adding a present key or
            // removing a missing one, so repeating a call with the same state changes nothing.
            HashSet<AutoWhOperationKey> collection = null;
            switch (operation)
            {
                case Operation.PUSH:
                    collection = _disabledPushes.hashSet;
                    break;
                case Operation.PULL:
                default:
                    collection = _disabledPulls.hashSet;
                    break;
            }

            AutoWhOperationKey key = new AutoWhOperationKey(building, product);

            if (enabled)
            {
                collection.Remove(key);
            }
            else
            {
                collection.Add(key);
            }
        }

        /// <summary>
        /// Applies one state to every result (PUSH) or every ingredient (PULL) of the building's
        /// current recipe. A building with no RecipeUser or no current recipe is left unchanged.
        /// </summary>
        public void UpdateOperation(Building building, Operation operation, bool enabled)
        {
            RecipeUser recipeUser = building.GetComponent<RecipeUser>();
            if (!recipeUser || !recipeUser.currentRecipe)
            {
                return;
            }

            ProductList products=null;

            switch (operation)
            {
                case Operation.PUSH:
                    products = recipeUser.currentRecipe.result;
                    break;
                case Operation.PULL:
                default:
                    products = recipeUser.currentRecipe.ingredients;
                    break;
                
            }
            
            foreach (Product product in products)
                UpdateOperation(building, product.definition, operation, enabled);
        }

        /// <summary>
        /// Pull defaults by mode: SHOPS_NO disables shops, SHOPS_ONLY disables non-shops, ALL_OFF
        /// disables every client, and the other modes enable. Pushes default to enabled. Example:
        /// under SHOPS_ONLY a shop gets true and a non-shop gets false.
        /// </summary>
        private bool EnableClientPullByDefault(IWarehouseClient client, Operation operation)
        {
            if (operation == Operation.PULL)
            {
                if (_awhPullMode == AwhPullMode.SHOPS_NO)
                {
                    if (client.building.HasTag(shopTag))
                        return false;
                }
                else if (_awhPullMode == AwhPullMode.SHOPS_ONLY)
                {
                    if (!client.building.HasTag(shopTag))
                        return false;
                }

                return _awhPullMode != AwhPullMode.ALL_OFF;
            }

            return true;
        }

        private bool EnableAutoWhModeByDefault()
        {
            // True for any warehouse not owned by the active player. For the active player's own
            // warehouse it is true only while the auto-warehouse option is on.
            return building.buildingOwner != Player.activeActor || GameOptions.autoWhEnabled;
        }

        #region Event handlers

        void OnDiscoverableRegistered(BuildingDiscoverer discoverer, IDiscoverable discoverable)
        {
            // Discoverables that are not warehouse clients are ignored.
            var ownableDiscoverable = discoverable as IWarehouseClient;

            if (ownableDiscoverable == null)
            {
                return;
            }

            // A client that can both pull and push goes into both lists.
            if (ownableDiscoverable.canPull)
            {
                _pullClients.Add(ownableDiscoverable);
            }

            if (ownableDiscoverable.canPush)
            {
                _pushClients.Add(ownableDiscoverable);
            }
            
            _clients.Add(ownableDiscoverable);
            
            clientsStat.SetValue(_clients.Count, true, true);

            // A client in explicit manual mode keeps its options untouched.
            if (EnableAutoWhModeByDefault() && !ownableDiscoverable.logistics.explicitManualMode)
            {
                ownableDiscoverable.logistics.options |= LogisticsUserOptions.AUTO_WH;
            }

            // This subscription lets recipe switches on the client update this warehouse's
            // disabled sets.
            var user = ownableDiscoverable.building.GetComponent<RecipeUser>();
            if (user)
            {
                user.onRecipeChanged.AddListener(_onRecipeChangedDelegate);
            }
        }

        void OnDiscoverableUnregistered(BuildingDiscoverer discoverer, IDiscoverable discoverable)
        {
            var ownableDiscoverable = discoverable as IWarehouseClient;

            if (ownableDiscoverable == null)
            {
                return;
            }

            if (ownableDiscoverable.canPull)
            {
                _pullClients.Remove(ownableDiscoverable);
            }

            if (ownableDiscoverable.canPush)
            {
                _pushClients.Remove(ownableDiscoverable);
            }
            
            _clients.Remove(ownableDiscoverable);

            // Removes the client's pull keys for the products it needs now and its push keys for
            // the current recipe's results. Keys for other products stay in the sets.
            foreach (var product in ownableDiscoverable.GetNeededProducts())
            {
                _disabledPulls.Remove(new AutoWhOperationKey(ownableDiscoverable.building,
                    product.definition));
            }

            var user = ownableDiscoverable.building.GetComponent<RecipeUser>();
            if (user)
            {
                if (user.currentRecipe)
                {
                    foreach (var product in user.currentRecipe.result.entries)
                    {
                        _disabledPushes.Remove(new AutoWhOperationKey(ownableDiscoverable.building,
                            product.definition));
                    }
                }

                user.onRecipeChanged.RemoveListener(_onRecipeChangedDelegate);
            }
        }

        /// <summary>
        /// With no previous recipe, a client whose autoWarehousePush is off gets every result of
        /// the new recipe disabled for push. The recipe overload reads currentRecipe for this.
        /// </summary>
        private void OnRecipeChanged(RecipeUser recipeUser, Recipe oldRecipe, Recipe recipe)
        {
            if (!oldRecipe)
            {
                var client = recipeUser.GetComponent<IWarehouseClient>();
                if (client != null)
                {
                    if (!client.autoWarehousePush)
                        UpdateOperation(recipeUser.building, Operation.PUSH, false);
                }

                return;
            }

            // Removes the old recipe's result keys. The flag stays true only if every one of them
            // was present, meaning all were disabled; the new recipe's results are then disabled
            // too, so a fully disabled building stays disabled. Partly disabled old results leave
            // the new ones enabled. An old recipe with no results also leaves the flag true.
            var wasAllProductsPushEnabled = true;

            foreach (var product in oldRecipe.result.entries)
            {
                var operationKey = new AutoWhOperationKey(recipeUser.building, product.definition);
                if (!_disabledPushes.Remove(operationKey))
                {
                    wasAllProductsPushEnabled = false;
                }
            }

            if (wasAllProductsPushEnabled)
            {
                foreach (var product in recipe.result.entries)
                {
                    UpdateOperation(recipeUser.building, product.definition, Operation.PUSH,
                        false);
                }
            }

            // The same rule, applied to ingredients and the disabled-pull set.
            var wasAllProductsPullEnabled = true;

            foreach (var product in oldRecipe.ingredients.entries)
            {
                var operationKey = new AutoWhOperationKey(recipeUser.building, product.definition);
                if (!_disabledPulls.Remove(operationKey))
                {
                    wasAllProductsPullEnabled = false;
                }
            }

            if (wasAllProductsPullEnabled)
            {
                foreach (var product in recipe.ingredients.entries)
                {
                    UpdateOperation(recipeUser.building, product.definition, Operation.PULL,
                        false);
                }
            }
        }

        #endregion

        #region MonoBehaviour functions

        /// <summary>
        /// The client lists must exist before discoverer events arrive, because the handlers
        /// subscribed here fill them.
        /// </summary>
        void Awake()
        {
            // The comparison reads _awhPullMode each time it runs.
            _pullClients = new SortedList<IWarehouseClient>(ClientPullComparison);
            _pushClients = new List<IWarehouseClient>();
            _onRecipeChangedDelegate = OnRecipeChanged;

            discoverer.discoverableRegistered += OnDiscoverableRegistered;
            discoverer.discoverableUnregistered += OnDiscoverableUnregistered;
            discoverer.discoverablesUpdated += OnDiscoverablesUpdated;
        }

        void OnDestroy()
        {
            // Unity's null check skips unsubscribing when the discoverer has already been
            // destroyed.
            if (discoverer)
            {
                discoverer.discoverableRegistered -= OnDiscoverableRegistered;
                discoverer.discoverableUnregistered -= OnDiscoverableUnregistered;
                discoverer.discoverablesUpdated -= OnDiscoverablesUpdated;
            }
        }

        /// <summary>
        /// Shops compare before non-shops under SHOPS_PLUS and after them under USERS_PLUS. Every
        /// other pair, and every other mode, compares as 0 and leaves the tie to the caller.
        /// Example under SHOPS_PLUS: shop against non-shop gives -1.
        /// </summary>
        public int ClientPullComparison(IWarehouseClient lhs, IWarehouseClient rhs)
        {
            if (_awhPullMode == AwhPullMode.SHOPS_PLUS)
            {
                var isShopLhs = lhs.building.HasTag(shopTag);
                var isShopRhs = rhs.building.HasTag(shopTag);

                if (isShopLhs && !isShopRhs)
                {
                    return -1;
                }

                if (isShopRhs && !isShopLhs)
                {
                    return 1;
                }
            }
            else if (_awhPullMode == AwhPullMode.USERS_PLUS)
            {
                var isShopLhs = lhs.building.HasTag(shopTag);
                var isShopRhs = rhs.building.HasTag(shopTag);

                if (isShopLhs && !isShopRhs)
                {
                    return 1;
                }

                if (isShopRhs && !isShopLhs)
                {
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// A discoverer update resets every pull client's per-product pull state to the current
        /// mode's default.
        /// </summary>
        void OnDiscoverablesUpdated()
        {
            UpdateAllOperations(Operation.PULL);
        }

        #endregion

        #region IBuildingBuiltCallbackReceiver

        public void OnBuilt(Building building)
        {
            // Starts at EQUALLY when the auto-send-to-shop option is on, otherwise at SHOPS_NO.
            _awhPullMode = GameOptions.autoSendToShop ? AwhPullMode.EQUALLY : AwhPullMode.SHOPS_NO;
        }

        #endregion

        #region IBuildingPanelModuleValidator implementation

        public bool IsValidatorForModule(BuildingPanelModule module)
        {
            return module == requestsModule;
        }

        /// <summary>
        /// The requests module appears only for the active player's own warehouse, and only while
        /// logistic requests are enabled in the game options.
        /// </summary>
        public bool ValidateModule(BuildingPanelModule module)
        {
            if (building.GetOwner() != Player.activeActor)
            {
                return false;
            }

            return module == requestsModule && GameOptions.logisticRequestsEnabled;
        }

        #endregion
    }
}
