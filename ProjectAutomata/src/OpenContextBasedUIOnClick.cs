using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    //Opens the assigned UI when clicked
    public class OpenContextBasedUIOnClick : MonoBehaviour, IPointerClickHandler
    {
        [GameDataObjectProperty(typeof(ContextBasedUI))] public ContextBasedUI ui;

        /// <summary>
        /// Can only be one window for this element be alive at a time?
        /// </summary>
        [Tooltip("Can only be one window for this element be alive at a time?")]
        public bool onlyOneAtATime = true;

        public ContextBasedUI alreadyExistingUI { get; set; }

        public static event Action<ContextBasedUI, GameObject> onContextBasedUIOpened;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (EditMode.IsAnyEditModeCurrentlyActive())
                return;

            if (eventData.button != PointerEventData.InputButton.Left)
                return;

            Open();
        }

        /// <summary>
        /// With onlyOneAtATime set the existing window is reused and refocused, and the opened hook
        /// still runs each time.
        /// </summary>
        public void Open()
        {
            if (!CanOpen()) return;

            ContextBasedUI result;

            if (onlyOneAtATime && alreadyExistingUI != null)
            {
                result = alreadyExistingUI;
            }
            else
            {
                result = ContextBasedUI.Open(ui, gameObject);

                if (onlyOneAtATime)
                    alreadyExistingUI = result;
            }

            result.Focus();
            OnContextBasedUIOpened(result);
        }

        protected virtual void OnContextBasedUIOpened(ContextBasedUI ui)
        {
            onContextBasedUIOpened?.Invoke(ui, gameObject);
        }

        protected virtual bool CanOpen()
        {
            return true;
        }

        protected virtual void OnDestroy()
        {
            if (alreadyExistingUI != null)
            {
                // Owned windows are destroyed along with their source object, but only the one
                // tracked when onlyOneAtATime was set. It is hidden at once, so it no longer
                // updates for a context that is gone until the destroy lands at the frame's end.
                alreadyExistingUI.Hide();
                Destroy(alreadyExistingUI.gameObject);
            }
        }
    }
}
