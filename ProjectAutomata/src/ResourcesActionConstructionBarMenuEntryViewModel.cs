/*
 * A menu entry that places a given resource node. It shows the node's name, product, icon and
 * build cost, and starts the resource node build mode prepared with that node.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ResourcesActionConstructionBarMenuEntryViewModel : ConstructionBarMenuEntryViewModel
    {
        public ResourceNode resourceNode { get; }

        public ResourcesActionConstructionBarMenuEntryViewModel(ResourceNode resourceNode) { this.resourceNode = resourceNode; }

        public override string description => resourceNode.displayName + " (" + resourceNode.resourceProduct.productName + ")";
        public override Sprite image => resourceNode.icon;
        /// <summary>
        /// Falls back to the product name when the node has no display name.
        /// </summary>
        public override string name => resourceNode.displayName ?? resourceNode.resourceProduct.productName;
        public override string cost => Currency.ToString(resourceNode.buildCost);
        /// <summary>
        /// Only the entry for the node currently being placed is active.
        /// </summary>
        public override bool isActive => BuildResourceNodeBuildMode.instance.enabled && resourceNode == BuildResourceNodeBuildMode.instance.resourceNodePrefab;

        public override void Invoke()
        {
            // The mode must be prepared with the node before it starts.
            BuildResourceNodeBuildMode.instance.PrepareMode(resourceNode);
            BuildResourceNodeBuildMode.instance.StartMode();
        }
    }
}
