/*
 * Animates a CanvasGroup's alpha. Reset fills the field from the same object in the editor, and
 * Initialize falls back to the inherited FindTarget when the field is unset. OnStart records the
 * current alpha. To blends from that alpha to `to`, and From blends from `from` back to it.
 */
using UnityEngine;

namespace ProjectAutomata 
{
    public class CanvasGroupAlphaAnimator : AnimationComponent
    {

        public float from;
        public float to;
        public CanvasGroup canvasGroup;

        private float start;

        private void Reset()
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        protected override void Initialize()
        {
            if (!canvasGroup)
                canvasGroup = this.FindTarget<CanvasGroup>();
        }

        protected override void OnStart()
        {
            this.start = canvasGroup.alpha;
        }

        protected override void Animate(float normalizedTime)
        {
            switch (this.animationType)
            {
                case AnimationComponent.AnimationType.FromTo:
                    // Plain interpolation between the two fields; from 0, to 1 at time 0.25 gives
                    // alpha 0.25.
                    canvasGroup.alpha = Mathf.Lerp(this.from, this.to, normalizedTime);
                    break;
                case AnimationComponent.AnimationType.To:
                    canvasGroup.alpha = Mathf.Lerp(this.start, this.to, normalizedTime);
                    break;
                case AnimationComponent.AnimationType.From:
                    canvasGroup.alpha = Mathf.Lerp(this.from, this.start, normalizedTime);
                    break;
            }
        }
    }
}
