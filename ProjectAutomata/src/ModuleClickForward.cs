/*
 * Forwards pointer clicks on a module to every click handler on its owner, so clicking a module
 * acts like clicking the owner's building.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    [RequireComponent(typeof(Module))]
    public class ModuleClickForward : MonoBehaviour, IPointerClickHandler
    {
        Module _module;
        public Module module {
            get {
                if (_module == null)
                {
                    _module = GetComponent<Module>();
                }
                return _module;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Handlers are collected on each click, so ones added later are included.
            var handlers = module.moduleOwner.GetComponents<IPointerClickHandler>();
            foreach (var handler in handlers)
            {
                handler.OnPointerClick(eventData);
            }
        }
    }
}
