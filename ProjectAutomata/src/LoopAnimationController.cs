/*
 * Keeps each listed animation component running by calling Play on any that is not playing,
 * checked every frame while loop is true. When loop is false, this controller no longer restarts
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata 
{
    public class LoopAnimationController : AnimationControllerBase
    {
        public bool loop = true;
        public List<AnimationComponent> components;

        private void Update()
        {
            if (loop)
            {
                foreach (var component in components)
                {
                    if (!component.isPlaying) 
                    {
                        component.Play();
                    }                    
                }
            }
        }
    }
}
