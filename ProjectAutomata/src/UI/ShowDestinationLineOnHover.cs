/*
 * While the pointer is over this element, the shared BuildingToTargetLine shows a forced line from
 * its current origin to building, and it hides the line on exit. Both events do nothing when
 * building is unset or no line instance exists.
 */
using ProjectAutomata;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public class ShowDestinationLineOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [HideInInspector]
        public Building building;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (building == null || BuildingToTargetLine.instance == null)
                return;

            BuildingToTargetLine.instance.ForcedShowFromCurrentOriginToBuilding(building);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (building == null || BuildingToTargetLine.instance == null)
                return;

            BuildingToTargetLine.instance.HideForcedLine();
        }
    }
}
