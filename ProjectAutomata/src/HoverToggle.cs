/*
 * Shows the hover object and hides the normal one while the pointer is over this element, and does
 * the reverse on exit. Enabling and disabling both reset to the normal look by calling the exit
 * handler with null. Neither handler reads its event argument, so null is accepted.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class HoverToggle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject normal;
        public GameObject hover;
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!enabled)
            {
                return;
            }

            hover.SetActive(true);
            normal.SetActive(false);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!enabled)
            {
                return;
            }

            hover.SetActive(false);
            normal.SetActive(true);
        }

        private void OnEnable()
        {
            OnPointerExit(null);
        }

        private void OnDisable()
        {
            OnPointerExit(null);
        }

        private void Update()
        {

        }
    }
}
