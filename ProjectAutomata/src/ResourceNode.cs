/*
 * Represents a harvestable resource deposit sitting on one world tile. The static Create overloads
 * instantiate a prefab under a per-prefab folder and register it in World.ResourceNodes and the
 * spatial tree through Initialize; fresh placement also marks the tile's block flags. Remove
 * undoes the array and block entries and destroys the object, while OnDestroy takes it out of the
 * spatial tree. Mining either delegates to an attached ResourceSite or lowers the node's own
 * amount, removing the node on depletion unless it may still be harvested. One Harvester at a time
 * is stored as the reserver, and amount changes are raised through resourceAmountChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class ResourceNode : MonoBehaviour, IMineable
    {
        public ResourceNode prefab;

        public string displayName;
        public Sprite icon;

        public bool showInScenarioResourcesBar;

        public bool requiresSite;

        [GameDataObjectProperty(typeof(ProductDefinition))]
        public ProductDefinition resourceProduct;

        [FormerlySerializedAs("canBeMinedIfDepleted")]
        public bool canBeHarvestedIfDepleted;
        public ResourceNodeGeneration generation;

        public ResourceNodeVisuals visuals;

        public GameObject labelPrefabOverride;

        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent buildAudioEvent;

        [FormerlySerializedAs("cost")]
        public double buildCost = 100;

        public float productionSpeedModifierIfDepleted = 0.25f;

        public Action<Harvester> OnReserved;
        public Action<ResourceNode> OnRemoved;

        private bool _isDestroyed;

        protected int _resourceAmount;
        private int _initialAmount;
        protected ResourceSite _site;

        /// <summary>
        /// Null when no World instance exists.
        /// </summary>
        public static ISpatialCollection2D<ResourceNode> All => ManagerBehaviour<World>.instance?.resourceNodes.resourceNodeQuadTree;
        private static Transform folder => SceneFolders.GetFolder("ResourceNodesFolder");

        /// <summary>
        /// ResourceNodeConstructable overrides this to stay false until construction finishes.
        /// </summary>
        public virtual bool canBeHarvested => true;
        
        #region Reservation

        public Harvester reserver { get; private set; }
        public bool reserved => reserver != null;

        #endregion

        #region Node Pooling
        
        /// <summary>
        /// Used when loading, and it neither checks nor sets the tile's block flags.
        /// LoadSavegameData runs Initialize, which rolls a random initial amount, and then
        /// overwrites both amounts with the saved ones.
        /// </summary>
        public static void Create(ResourceNode prefab, SavegameResourceNodeData savegame)
        {
            ResourceNode node = Instantiate(prefab, World.Pos(savegame.index), Quaternion.identity);
            node.prefab = prefab;
            node.transform.parent = GetModelFolder(prefab.name);
            node.LoadSavegameData(savegame);   
        }

        public static ResourceNode Create(ResourceNode prefab, int tileIndex)
        {
            if (!prefab)
                throw new ArgumentNullException();

            // Which block reason is passed to IsBlocked depends on whether this prefab spawns on
            // water. A blocked tile returns null and nothing is created.
            BlockReason reasonToIgnore = prefab.generation.canSpawnOnWater
                ? BlockReason.CantBuildResourceOnWater
                : BlockReason.CantBuild;
            if (World.Block.IsBlocked(tileIndex, reasonToIgnore)) 
                return null;
            
            // The prefab's own block flags are OR-ed into the tile before the node exists; Remove
            // later clears the same bits.
            World.Block.blocked[tileIndex] |= prefab.generation.blockReason;

            ResourceNode existing = All.Get(tileIndex);
            // Unity defers Destroy, so the old node's OnDestroy removes it from the spatial tree
            // only later, after the new node has already been inserted.
            if (existing != null)
                Destroy(existing.gameObject);

            ResourceNode node = Instantiate(prefab, World.Pos(tileIndex), Quaternion.identity, GetModelFolder(prefab.name));
            node.prefab = prefab;
            node.Initialize(tileIndex);

            return node;
        }

        public static void Remove(ResourceNode node)
        {
            // The tile is derived from the current position, so the node must still sit on its
            // tile.
            int index = Tile.GetIndex(node.transform.position);
            // Order matters here: the world slot and block bits are cleared and
            // OnResourceDestroyed fires before the site and OnRemoved listeners are told, and the
            // GameObject is destroyed last.
            World.ResourceNodes.resourceNodes[index] = null;
            World.Block.blocked[index] &= ~node.generation.blockReason;
            World.ResourceNodes.OnResourceDestroyed?.Invoke(index);

            node.resourceSite?.RemoveNode(node);
            node.OnRemoved?.Invoke(node);
            Destroy(node.gameObject);
        }

        /// <summary>
        /// Returns the child of ResourceNodesFolder named after the prefab, creating it at zero
        /// local position and identity rotation on first use. This groups instances per prefab.
        /// </summary>
        private static Transform GetModelFolder(string name)
        {
            Transform folderTransform = folder.Find(name);
            if (folderTransform == null)
            {
                GameObject folderGo = new GameObject(name) 
                {
                    transform = 
                    { 
                        parent = folder, 
                        localRotation = Quaternion.identity, 
                        localPosition = Vector3.zero
                    } 
                };
                folderTransform = folderGo.transform;
            }

            return folderTransform;
        }
        
        #endregion

        #region Events

        /// <summary>
        /// Overriding classes call this base. The initial amount comes from generation for the
        /// current difficulty index, and an out-of-range index gives 0.
        /// </summary>
        public virtual void Initialize(int tileIndex)
        {
            World.ResourceNodes.resourceNodes[tileIndex] = this;

            // Render
            visuals.Initialize(this, tileIndex);
            _initialAmount = generation.GetInitialAmount(ManagerBehaviour<GameParametersManager>.instance.difficulty.resourceDifficultyIndex);
            _resourceAmount = _initialAmount;
            
            // Into spatial tree for searching
            All.Insert(this);
        }

        public virtual void OnBuiltOnTop(Building building)
        {
            // Render
            visuals.BuiltOnTop(building);
        }

        /// <summary>
        /// Whenever harvester on this resourceNode is demolished
        /// </summary>
        public virtual void HarvesterDemolished(Building building)
        {
            visuals.DemolishedOnTop(building);
        }

        public virtual SavegameResourceNodeData GetSaveData()
        {
            return new SavegameResourceNodeData
            {
                index = Tile.GetIndex(transform.position),
                remainingResource = _resourceAmount,
                initialResource = _initialAmount
            };
        }

        /// <summary>
        /// Initialize must run first because it sets the amounts from a fresh roll, which the saved
        /// values then replace.
        /// </summary>
        public virtual void LoadSavegameData(SavegameResourceNodeData data)
        {
            Initialize(data.index);
            _initialAmount = data.initialResource;
            _resourceAmount = data.remainingResource;
        }

        public void Reserve(Harvester reserver)
        {
            // A second harvester only triggers an error log; the reservation still passes to it,
            // and OnReserved fires on every call.
            if (reserved && this.reserver != reserver)
            {
                Debug.LogError("Trying to reserve a " + resourceProduct.productName + " that has already been reserved by another harvester");
            }

            this.reserver = reserver;
            OnReserved?.Invoke(this.reserver);
        }

        public void OnDrawGizmosSelected()
        {
            if (reserved)
            {
                Gizmos.DrawCube(transform.position, Vector3.one);
                Gizmos.DrawLine(transform.position + Vector3.up * 0.5f, reserver.transform.position + Vector3.up * 0.5f);
                Gizmos.DrawCube(reserver.transform.position, Vector3.one);
            }
        }

        /// <summary>
        /// A node allowed to be harvested when depleted stays in place at zero.
        /// </summary>
        public void OnDepleted()
        {
            if (!canBeHarvestedIfDepleted)
                Remove(this);
        }

        protected virtual void OnDestroy()
        {
            // This guard makes the cleanup run once, even when OnDestroy is called directly, as
            // ResourceNodeDemolishable.OnDemolish does before Unity calls it again.
            if (_isDestroyed)
                return;

            visuals?.Clear();
            All?.Remove(this);

            _isDestroyed = true;
        }
        #endregion

        #region IMineable

        /// <summary>
        /// When the node is attached to a site, the site's amount is reported instead of the node's
        /// own.
        /// </summary>
        public int resourceAmount => _site?.resourceAmount ?? _resourceAmount;

        public event ResourceAmountChangedEventHandler resourceAmountChanged;

        public bool MineResource(int amount)
        {
            // With infinite resources the call succeeds without changing any amount or raising
            // events.
            if (ManagerBehaviour<GameParametersManager>.instance.difficulty.infiniteResources)
                return true;

            if (_site != null)
                return _site.MineResource(amount);
            
            bool hadEnough = resourceAmount >= amount;
            // The amount is clamped between 0 and the initial amount. With 30 left and 50 mined,
            // hadEnough is false and the amount becomes 0, which triggers OnDepleted and then the
            // change event.
            _resourceAmount = Mathf.Clamp(resourceAmount - amount, 0, _initialAmount);
            if (_resourceAmount <= 0)
            {
                OnDepleted();
            }
            OnResourceAmountChanged();
            // This check uses the amount held before subtraction, so with 100 left and 50 mined it
            // compares 100 against 50 and returns true.
            return canBeHarvestedIfDepleted || hadEnough;
        }

        private void OnResourceAmountChanged()
        {
            resourceAmountChanged?.Invoke(this, _resourceAmount);
        }
        
        /// <summary>
        /// Re-raises a site's change as this node's event, passing the node's own _resourceAmount.
        /// </summary>
        private void OnSiteResourceAmountChanged(IMineable mineable, int amount)
        {
            OnResourceAmountChanged();
        }

        public ResourceSite resourceSite
        {
            get => _site;
            set
            {
                // The same-value check prevents subscribing twice to one site; otherwise the
                // handler moves from the old site to the new one.
                if (_site == value)
                    return;
                
                if (_site != null)
                    _site.resourceAmountChanged -= OnSiteResourceAmountChanged;
                
                _site = value;
                if (_site != null)
                    _site.resourceAmountChanged += OnSiteResourceAmountChanged;
            }
        }
        #endregion
    }
}
