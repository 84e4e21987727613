/*
 * Holds the modules attached to a building, starts build mode for new ones, and registers modules
 * created there. Built modules are added once, initialized and announced through onModuleBuilt;
 * removal raises onModuleRemoved. Demolishing the owner demolishes every module, and after loading
 * each saved module is initialized again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    [RequireComponent(typeof(Building))]
    public class ModuleOwner : BuildingBehaviour
    {
        /// <summary>
        /// Saved with the game; every module here has been passed to Initialize.
        /// </summary>
        [SavegameSerialized] public List<Module> modules = new List<Module>();

        [FormerlySerializedAs("ModulePrefab"), GameDataObjectProperty(typeof(Building))] [SerializeField]
        public Building modulePrefab;
        /// <summary>
        /// Upper limit checked by canBuildModules and StartBuildNode.
        /// </summary>
        public int maxModuleCount = 5;
        public int radius = 10;
        public event Action<Module> onModuleBuilt;
        public event Action<Module> onModuleRemoved;

        LazyComponentRef<IProductStorage> _productStorage;
        IProductStorage productStorage {
            get { return _productStorage.Get(this); }
        }

        public int moduleCount {
            get { return modules.Count; }
        }

        /// <summary>
        /// False when no prefab is set or the limit is reached.
        /// </summary>
        public bool canBuildModules {
            get
            {
                return modulePrefab != null &&
                       moduleCount < maxModuleCount;
            }
        }

       
        public Recipe currentRecipe {
            // The recipe comes from the building's recipe user, which modules read through this
            // property.
            get { return building.recipeUser.currentRecipe; }
        }

        private void Awake()
        {
            building.onDemolish += OnDemolish;
        }

        void OnDemolish(Building b, IActor demolisher, IActor owner)
        {
            // A pooled copy is iterated because demolished modules may remove themselves from the
            // list.
            var toIterate = ListPool<Module>.Get(modules);
            foreach (var module in toIterate) {
                module.building.OnDemolish(demolisher);
            }
            ListPool<Module>.Return(toIterate);
        }
        
        /// <summary>
        /// Does nothing without a prefab or at the module limit.
        /// </summary>
        public void StartBuildNode()
        {
            if (modulePrefab == null || moduleCount >= maxModuleCount)
            {
                return;
            }

            BuildBuildingMode.instance.PrepareAndStart(modulePrefab, null, gameObject);

            if (moduleCount > 0)
            {
                // New modules start with the rotation of the most recently added one.
                BuildBuildingMode.instance.rotation = (Direction) modules[moduleCount - 1].building.transform.rotation.GetDirection();
            }

            var outline = GetComponent<BuildingOutline>();
            if (outline)
            {
                outline.ToggleHighlight(true, true);
            }
        }

        public void OnBuildingCreatedInContext(Building building)
        {
            Module module = building.module;
            if (module != null)
            {
                // Prevents duplicates, but Initialize and onModuleBuilt still run for a module
                // already listed.
                if (!modules.Contains(module))
                {
                    modules.Add(module);
                }
                module.Initialize(this);

                if (onModuleBuilt != null)
                {
                    onModuleBuilt(module);
                }
            }
        }

        public void Remove(Module module)
        {
            if (modules.Contains(module))
            {
                modules.Remove(module);
                // The event fires only when the module was actually listed.
                if (onModuleRemoved != null)
                {
                    onModuleRemoved(module);
                }
            }
        }

        public bool IsWithinRange(int myTile, int tile)
        {
            // Strictly less: with radius 10, a tile at distance 10 is out of range.
            return Tile.Distance(myTile, tile) < radius;
        }

        public bool IsWithinRange(int tile)
        {
            return IsWithinRange(building.tile, tile);
        }

        // save game compliance: things that should be true after loading a stored state
        public void AfterSavegameLoad()
        {
            // all modules should still be on & initialized right after loading a game
            foreach (var module in modules)
            {
                // Initialize restores the owner link and the upkeep registration for each loaded
                // module.
                module.Initialize(this);
            }
        }
    }
}
