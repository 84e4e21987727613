/*
 * Sets a UI Graphic's color by sampling the gradient at the normalized time; animationType and any
 * start value play no part.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ProjectAutomata {
    public class ColorAnimator : AnimationComponent
    {
        public Graphic target;
        public Gradient gradient;

        protected override void Initialize()
        {
        }

        protected override void Animate(float normalizedTime)
        {
            target.color = gradient.Evaluate(normalizedTime);
        }
    }
}
