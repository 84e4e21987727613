/*
 * Relays the pointer entering and leaving this UI object to the onEnter and onExit UnityEvents,
 * with no filtering by button.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
	public class MouseEnterExitEventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public UnityEvent onEnter;
		public UnityEvent onExit;

		public void OnPointerEnter(PointerEventData eventData)
		{
			onEnter.Invoke();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			onExit.Invoke();
		}
	}
}
