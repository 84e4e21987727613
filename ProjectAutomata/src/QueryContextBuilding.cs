/*
 * Shows this building's name and description in the query tool while the pointer is over it, with
 * no parameters, and hides it on exit.
 */
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
	public class QueryContextBuilding : BuildingBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public void OnPointerEnter(PointerEventData eventData)
		{
			QueryToolUI.instance.ShowInfo(new QueryInfo(building.buildingName, building.description), null, gameObject);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			QueryToolUI.instance.HideInfo(gameObject);
		}
	}
}
