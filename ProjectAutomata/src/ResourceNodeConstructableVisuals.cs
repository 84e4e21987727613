/*
 * Shows a being-constructed variation category for constructable nodes until construction
 * completes, then rebuilds the base visuals without that category. The tile index is kept so the
 * rebuild can reuse it.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ResourceNodeConstructableVisuals : ResourceNodeVisuals
    {
        [GameDataObjectProperty(typeof(VariationCategory))]
        public VariationCategory beingConstructedVisualizationsCategory;

        private int _tileIndex;

        public override void Initialize(ResourceNode node, int tileIndex)
        {
            _tileIndex = tileIndex;
            visualizationsCategory = beingConstructedVisualizationsCategory;

            if (node is ResourceNodeConstructable constructable)
            {
                // A node that is already finished, such as one loaded after completion, starts
                // with no category; other node types keep the being-constructed category.
                if (!constructable.canBeHarvested)
                    constructable.OnConstructionCompleted.AddListener(ConstructionCompleted);
                else
                    visualizationsCategory = null;
            }

            base.Initialize(node, tileIndex);
        }

        private void ConstructionCompleted(ResourceNode node)
        {
            Clear();
            visualizationsCategory = null;
            base.Initialize(node, _tileIndex);
        }
    }
}
