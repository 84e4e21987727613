/*
 * Editor gizmo helper that searches for resource nodes within Range of its tile whenever that tile
 * changes, and sorts them nearest first by world distance. In the scene view it draws a green cube
 * on each node in that order, stopping once the selection list holds MaxNodeCount entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ProjectAutomata;

namespace ProjectAutomata
{
    public class ResourceHighlight : MonoBehaviour
    {
        private readonly List<ResourceNode> _inRange = new List<ResourceNode>();
        private readonly List<ResourceNode> _selected = new List<ResourceNode>();
        /// <summary>
        /// Tile of the last search. Update skips searching while this is unchanged.
        /// </summary>
        private int _lastIndex = -1;

    	public float Range;
        public int MaxNodeCount;

    	private void Update()
    	{
            int index = Tile.GetIndex(transform.position);

            if (_lastIndex == index)
                return;

            // Results are replaced on every tile change, not merged.
            _inRange.Clear();
            _lastIndex = index;

    		ResourceNode.All.SearchObjects(index, Range, _inRange);

            _inRange.Sort(CompareNode);
    	}

        /// <summary>
        /// Sorts nulls first, then by distance from this object, nearest first, with equal
        /// distances comparing as 0. Example: nodes 3 and 5 units away compare as -1, so the node 3
        /// units away comes first.
        /// </summary>
        private int CompareNode(ResourceNode resourceNode, ResourceNode node)
        {
            if (resourceNode == null)
            {
                if (node == null) return 0;
                return -1; 
            }

            if (node == null)
                return 1;

            var lDist = Vector3.Distance(resourceNode.transform.position, transform.position);
            var rDist = Vector3.Distance(node.transform.position, transform.position);

            if (lDist > rDist) return 1;
            if (lDist < rDist) return -1;

            return 0;
        } 

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.green;

            for (var i = 0; i < _inRange.Count; i++)
            {
                // The selection list keeps growing across gizmo passes, and drawing stops once it
                // reaches MaxNodeCount.
                if (_selected.Count >= MaxNodeCount)
                    break;

                var node = _inRange[i];

                // Null or destroyed nodes are skipped without counting toward the limit.
                if (node == null)
                    continue;

                Gizmos.DrawCube(node.transform.position, Vector3.one);

                _selected.Add(node);
            }
        }
    }
}
