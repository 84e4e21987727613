/*
 * On pointer down, focuses the assigned window controller, then resets the event data.
 */
using UnityEngine;
using UnityEngine.EventSystems;
namespace ProjectAutomata
{
	public class OutOfFocusClickHandler : MonoBehaviour, IPointerDownHandler, IEventSystemHandler
	{
		public void OnPointerDown(PointerEventData eventData)
		{
			this.controller.Focus();
			eventData.Reset();
		}

		public WindowController controller;
	}
}
