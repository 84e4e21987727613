/*
 * Drives a fixed array of animation components as one unit, forwarding Restart, Stop or Play to
 * each element in array order.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class AnimationSet : MonoBehaviour
    {
        public AnimationComponent[] animationComponents;

        public void Restart()
        {
            foreach (AnimationComponent t in animationComponents)
            {
                t.Restart();
            }
        }

        public void Stop()
        {
            foreach (AnimationComponent t in animationComponents)
            {
                t.Stop();
            }
        }


        public void Play()
        {
            foreach (AnimationComponent t in animationComponents)
            {
                t.Play();
            }
        }

    }
}
