/*
 * Invokes onClick when a pointer click on this object uses the configured button; clicks with any
 * other button are ignored.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
	public class ClickEventTrigger : MonoBehaviour, IPointerClickHandler
	{
		public PointerEventData.InputButton button;
		public UnityEvent onClick;
		
		public void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != button)
			{
				return;
			}
			
			onClick.Invoke();
		}
	}
}
