/*
 * A window controller bound to one context GameObject. Open instantiates a prefab under the window
 * manager's canvas and assigns the context. Initialize then pushes the context to the data-binding
 * root and raises onContextChanged for listeners such as the building panel, and a
 * ContextUIOpenEvent announces the new window.
 */
using UI;
using UI.DataBindings;
using UnityEngine;

namespace ProjectAutomata
{
    //Base class for all context based UI controllers
    public class ContextBasedUI : WindowController
    {
        public delegate void VoidDelegate();

        public event VoidDelegate onContextChanged;

        [SerializeField] public GameObject context;

        public static ContextBasedUI Open(ContextBasedUI prefab, GameObject context)
        {
            GameObject go = Instantiate(prefab.gameObject);
            go.transform.SetParent(ManagerBehaviour<WindowManager>.instance.canvas.transform, false);

            var ui = go.GetComponent<ContextBasedUI>();
            ui.context = context;
            ui.Initialize();

            var eventInfo = new ContextUIOpenEvent(ui);
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(eventInfo);

            return ui;
        }

        /// <summary>
        /// Needs a DataBindingGameObjectRoot on the same object. Calling it again after changing
        /// context rebinds the data and notifies listeners once more.
        /// </summary>
        public void Initialize()
        {
            GetComponent<DataBindingGameObjectRoot>().context = context;

            onContextChanged?.Invoke();
        }

        /// <summary>
        /// Only the opened width changes, and the AnimateSize is re-enabled to apply it; without
        /// that component the call does nothing.
        /// </summary>
        public void SetWidth(float w)
        {
            var animateSize = GetComponent<AnimateSize>();

            if (animateSize)
            {
                animateSize.OpenedSize.x = w;
                animateSize.enabled = true;
            }
        }
    }
}
