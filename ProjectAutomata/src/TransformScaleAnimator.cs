/*
 * Animates a Transform's local scale. Initialize falls back to the inherited FindTarget when no
 * target is set. OnStart records the current scale. To grows or shrinks from that scale to `to`,
 * and From runs from `from` back to it.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class TransformScaleAnimator : AnimationComponent
    {

        public Vector3 from;
        public Vector3 to;
        public Transform target;

        private Vector3 start;

        protected override void Initialize()
        {
            if (!target)
            {
                target = this.FindTarget<Transform>();
            }
        }

        protected override void OnStart()
        {
            this.start = target.localScale;
        }

        protected override void Animate(float normalizedTime)
        {
            switch (this.animationType)
            {
                case AnimationComponent.AnimationType.FromTo:
                    // Ignores the recorded scale; from (1,1,1) to (2,2,2) at t 0.5 gives
                    // (1.5,1.5,1.5).
                    target.localScale = Vector3.Lerp(this.from, this.to, normalizedTime);
                    break;
                case AnimationComponent.AnimationType.To:
                    target.localScale = Vector3.Lerp(this.start, this.to, normalizedTime);
                    break;
                case AnimationComponent.AnimationType.From:
                    target.localScale = Vector3.Lerp(this.from, this.start, normalizedTime);
                    break;
            }
        }
    }
}
