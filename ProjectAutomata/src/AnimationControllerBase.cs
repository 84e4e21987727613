/*
 * Collects the AnimationComponents on an object and sets each to manual start with no stop action,
 * so the controller alone decides when they play.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class AnimationControllerBase : MonoBehaviour
    {
        public void FindComponents(GameObject obj, List<AnimationComponent> componentsOut)
        {
            if (obj)
            {
                obj.GetComponents<AnimationComponent>(componentsOut);
            }

            // When obj is null, entries already in the list are still switched to manual.
            foreach (var animationComponent in componentsOut)
            {
                animationComponent.startType = AnimationComponent.StartType.Manual;
                animationComponent.stopAction = AnimationComponent.StopActionType.None;
            }
        }
    }
}
