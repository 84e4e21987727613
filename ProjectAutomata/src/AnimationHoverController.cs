/*
 * Plays one group of animation components while the pointer is over this UI element and the other
 * group after it leaves, stopping the opposite group on each event. Awake hands each configured
 * GameObject and its list to the inherited FindComponents before any pointer event reads the
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ProjectAutomata 
{
    public class AnimationHoverController : AnimationControllerBase, IPointerEnterHandler, IPointerExitHandler
    {
        public GameObject enterAnimations; 
        public GameObject exitAnimations; 

        public List<AnimationComponent> enterAnimationComponents;
        public List<AnimationComponent> exitAnimationComponents;

        void Awake()
        {
            FindComponents(enterAnimations, enterAnimationComponents);
            FindComponents(exitAnimations, exitAnimationComponents);
        }
        public void OnPointerEnter(PointerEventData eventData)
        {
            // Enter starts the enter group and halts the exit group, so a quick leave-then-return
            // does not leave both running.
            enterAnimationComponents.ForEach(c => { c.Play();  });
            exitAnimationComponents.ForEach(c => { c.Stop(); });
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            enterAnimationComponents.ForEach(c => { c.Stop();  });
            exitAnimationComponents.ForEach(c => { c.Play(); });
        }
    }
}
