/*
 * A per-frame manager that shows a tooltip for the resource node under the mouse. Work happens
 * only when the mouse tile changes: the previous tooltip is closed first. Then a node on a valid
 * tile whose prefab is listed in validNodes gets a tooltip from the reserved or unreserved format.
 * The text is built when the tooltip opens.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class ResourceNodeTooltipCaster : ManagerBehaviour<ResourceNodeTooltipCaster>
    {
        private const string RESERVER_FORMAT_PARAM = "%r";
        private const string AMOUNT_FORMAT_PARAM = "%a";
        private int _currentTile;

        [GameDataObjectProperty(typeof(ResourceNode))]
        public ResourceNode[] validNodes;

        public string unreservedTooltip;
        public string reservedTooltip;

        public Vector3 offset;

        private ResourceNode _currentNode;
        public ResourceNode currentNode => _currentNode;

        private void Update()
        {
            if (_currentTile == MousePos.tileIndex)
                return;

            _currentTile = MousePos.tileIndex;

            // The tile is still recorded, so hovering over UI does not re-trigger until the mouse
            // moves to another tile. Any open node tooltip is closed here.
            if (EventSystem.current.IsPointerOverGameObject())
            {
                if (_currentNode)
                    SimpleTooltip.CloseTooltip();
                _currentNode = null;
                return;
            }

            if (_currentNode)
            {
                SimpleTooltip.CloseTooltip();
                _currentNode = null;
            }

            if (!Tile.IsValid(MousePos.tileIndex))
                return;

            _currentNode = World.ResourceNodes.resourceNodes[MousePos.tileIndex];
            if (!_currentNode)
                return;
            // A node whose prefab is not in validNodes gets no tooltip and is not kept as current.
            if (!validNodes.ArrayContains(_currentNode.prefab))
            {
                _currentNode = null;
                return;
            }
            
            SimpleTooltip.OpenTooltip(GetTooltipText(_currentNode), _currentNode.transform, offset, false);
        }

        private string GetTooltipText(ResourceNode node)
        {
            // %r becomes the reserving building's upper-cased name, or empty when the node is
            // unreserved; %a becomes the current amount. String.Replace swaps every occurrence.
            return (node.reserved ? reservedTooltip : unreservedTooltip)
                .Replace(RESERVER_FORMAT_PARAM, node.reserver?.buildingName.ToUpper() ?? string.Empty)
                .Replace(AMOUNT_FORMAT_PARAM, node.resourceAmount.ToString());
        }
    }
}
