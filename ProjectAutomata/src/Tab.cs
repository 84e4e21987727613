/*
 * A clickable tab that registers with the nearest TabsController above it, which switches it
 * between selected and deselected looks. Selecting shows its Content object, applies the
 * controller's active colors to its Graphic and child Text, and disables the VisualController
 * components on the same object. Deselecting hides Content, applies the disabled colors and
 * re-enables the cached VisualControllers. Clicks go to the controller, except that a selected
 * Deselectable tab deselects itself.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class Tab : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        public bool disableContentOnDisabled = true;
        public bool disableVisualControllersOnSelected = true;
        public TabsController Controller;
        public GameObject Content;
        public bool StartSelected;
        public bool Deselectable;

        List<VisualController> _visualControllers;
        Graphic _thisGraphic;
        Text _thisText;
        bool _selected;

        void Awake()
        {
            _visualControllers = GetComponents<VisualController>().ToList();
            _thisGraphic = GetComponent<Graphic>();
            _thisText = GetComponentInChildren<Text>();
            // Overwrites any Controller set in the inspector with the parent lookup.
            Controller = GetComponentInParent<TabsController>();
        }

        private void Start()
        {
            if (Controller)
            {
                Controller.AddTab(this);
            }
        }

        /// <summary>
        /// Looks for a parent controller each frame while none is known, for example after being
        /// moved under one, and registers once one is found.
        /// </summary>
        void Update()
        {
            if (Controller == null)
            {
                Controller = GetComponentInParent<TabsController>();
                if (Controller)
                {
                    Controller.AddTab(this);
                }
            }
        }

        /// <summary>
        /// Unregisters so the controller can hand selection to another tab.
        /// </summary>
        void OnDestroy()
        {
            if (Controller)
            {
                Controller.RemoveTab(this);
            }
        }

        /// <summary>
        /// Hides the content when the tab itself is disabled, if disableContentOnDisabled is set.
        /// </summary>
        void OnDisable()
        {
            if (Content && disableContentOnDisabled)
            {
                Content.SetActive(false);
            }
        }

        [ContextMenu("Select")]
        public void Selected()
        {
            if (Content)
            {
                Content.SetActive(true);
            }
            if (_thisGraphic)
            {
                // Requires Controller to be set whenever the tab has a Graphic or Text, since the
                // colors come from it.
                _thisGraphic.color = Controller.ActiveBackgroundColor;
            }
            if (_thisText)
            {
                _thisText.color = Controller.ActiveTextColor;
            }

            _selected = true;

            for (var i = 0; i < _visualControllers.Count; i++)
            {
                _visualControllers[i].enabled = false;
            }

            if (disableVisualControllersOnSelected)
            {
                // Re-queries the components so VisualControllers added after Awake are disabled
                // too; DeSelected re-enables only the cached ones.
                var controller2s = GetComponents<VisualController>();
                foreach (var visualController in controller2s)
                {
                    visualController.enabled = false;
                }
            }
        }

        [ContextMenu("Deselect")]
        public void DeSelected()
        {
            if (Content)
            {
                Content.SetActive(false);
            }
            if (_thisGraphic)
            {
                _thisGraphic.color = Controller.DisabledBackgroundColor;
            }
            if (_thisText)
            {
                _thisText.color = Controller.DisabledTextColor;
            }

            _selected = false;

            for (var i = 0; i < _visualControllers.Count; i++)
            {
                _visualControllers[i].enabled = true;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Controller == null) return;

            // Deselecting here does not inform the controller, which keeps this tab as its current
            // selection. A click on a selected tab that is not Deselectable does nothing.
            if (_selected && Deselectable)
            {
                DeSelected();
            }
            else if (!_selected)
            {
                Controller.TabClicked(this);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnPointerUp(PointerEventData eventData)
        {
        }
    }
}
