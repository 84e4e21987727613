/*
 * Base for metrics that keep buildings off resource nodes: a node may be built over only when its
 * prefab is not in the resources list.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class AvoidDemolishingResourceMetric : AiBuildingPlacementEvaluationMetric
    {
        [GameDataObjectProperty(typeof(ResourceNode))] public List<ResourceNode> resources;
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool CanBuildOnTopOfResource(ResourceNode resource)
        {
            return !resources.Contains(resource.prefab);
        }
    }
}
