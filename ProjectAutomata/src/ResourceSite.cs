/*
 * Tracks one cluster of resource nodes that share an amount to mine. A new site gets an amount
 * from the difficulty setting when initialised. A loaded site relinks its nodes from the tiles
 * saved by OnSavegameSerialize and its resource from the saved name. Mining lowers the shared
 * amount, and reaching zero tells each node it is depleted and raises onResourceSiteDepleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class ResourceSite: IMineable
    {

        [SavegameSerialized]
        public int center;

        [SavegameSerialized]
        int _resourceAmount;

        [SavegameSerialized]
        int _initialAmount;

        [SavegameSerialized]
        public RangedInt radius;

        public ResourceNode resource;

        public Region region { get; private set; }

        public ProductDefinition product => resource.resourceProduct;

        [SavegameSerialized]
        string _resourceName;

        List<ResourceNode> _nodes = new List<ResourceNode>();
        [SavegameSerialized]
        List<int> _nodeTiles = new List<int>();

        public ResourceSite() { }

        public ResourceSite(ResourceNode resource)
        {
            this.resource = resource;
            radius = resource.generation.spawnRadius;
            // -1 means no centre yet; Initialize adds a label only once center is set.
            center = -1;
        }

        public List<ResourceNode> nodes => _nodes;

        public event System.Action<ResourceSite> onResourceSiteDepleted;
        public void SetAmount(int amount)
        {
            // Sets both values, so the amount starts full and MineResource clamps to this ceiling.
            _resourceAmount = _initialAmount = amount;
        }
        public void SetRandomAmount()
        {
            int difficulty = ManagerBehaviour<GameParametersManager>.instance.difficulty.resourceDifficultyIndex;
            int amount = resource.generation.GetInitialAmount(difficulty);
            SetAmount(amount);
        }
        public void Initialize(Region region, bool isFromSavegame)
        {
            this.region = region;
            
            if (!isFromSavegame)
            {
                if(resource != null) SetRandomAmount();
            }
            else
            {
                // For a loaded site, tiles that hold no node are skipped and only the nodes found
                // are linked.
                foreach (int tile in _nodeTiles)
                {
                    ResourceNode node = ManagerBehaviour<World>.instance.resourceNodes.resourceNodes[tile];
                    if (node)
                    {
                        node.resourceSite = this;
                        _nodes.Add(node);
                    }
                }
            }

            if (_nodes.Count > 0 && center > -1)
            {
                var label = new GameObject("ResourceSite Label");
                // The label is parented to the first node but placed at the centre tile.
                label.transform.SetParent(_nodes[0].transform);
                label.AddComponent<ResourceSiteLabel>().Initialize(this);
                label.transform.position = World.Pos(center);
            }
        }

        public void AddNode(ResourceNode resourceNode)
        {
            _nodes.Add(resourceNode);
            resourceNode.resourceSite = this;
        }

        public void RemoveNode(ResourceNode resourceNode)
        {
            if (_nodes.Remove(resourceNode))
                resourceNode.resourceSite = null;

            // Only while the scenario is being edited does an empty site leave its region.
            if (ManagerBehaviour<ScenarioManager>.instance.isEditing)
            {
                if (_nodes.Count <= 0)
                    region.resourceSites.Remove(this);
            }
        }

        public int resourceAmount => _resourceAmount;

        public event ResourceAmountChangedEventHandler resourceAmountChanged;

        public bool MineResource(int amount)
        {
            if (ManagerBehaviour<GameParametersManager>.instance.difficulty.infiniteResources)
                return true;

            int availableAmount = _resourceAmount;
            // Clamped to 0 up to the initial amount. With 100 initial and 70 left, mining 30
            // leaves 40, and a negative amount refills but never past 100.
            _resourceAmount = Mathf.Clamp(_resourceAmount - amount, 0, _initialAmount);

            // Runs on every call that leaves the amount at zero, including calls on a site that
            // was already empty.
            if (_resourceAmount == 0)
            {
                // A copy: a node that depletes removes itself from the site.
                foreach (var node in _nodes.ToArray())
                {
                    node.OnDepleted();
                }
                // Resources that can be harvested when depleted keep their nodes.
                if (!resource.canBeHarvestedIfDepleted)
                {
                    _nodes.Clear();
                }
                onResourceSiteDepleted?.Invoke(this);
            }

            resourceAmountChanged?.Invoke(this, resourceAmount);

            if (resource.canBeHarvestedIfDepleted)
                return true;

            // This compares the amount available before mining against the request. For example, 10
            // available when mining 8 returns true; 5 available when mining 8 returns false.
            return !(availableAmount < amount);
        }

        public void OnSavegameSerialize()
        {
            // Node tiles are taken from current positions so that Initialize can find the nodes
            // again after loading.
            _nodeTiles = _nodes.Select(n => Tile.GetIndex(n.transform.position)).ToList();
            _resourceName = resource.name;
        }
        public void OnSavegameDeserialize()
        {
            resource = GameData.instance.GetAsset<ResourceNode>(_resourceName);
        }
    }
}
