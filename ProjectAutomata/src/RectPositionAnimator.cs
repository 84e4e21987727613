/*
 * Animates a RectTransform's anchored position. FromTo interpolates between the two fields. From
 * and To treat the fields as offsets added to the position recorded in OnStart, rather than as
 * absolute positions.
 */
using UnityEngine;

namespace ProjectAutomata 
{
    [RequireComponent(typeof(RectTransform))]
    public class RectPositionAnimator : AnimationComponent
    {
        public Vector2 from;
        public Vector2 to;
        public RectTransform rectTransform;

        private Vector2 start;

        private void Reset()
        {
            rectTransform = GetComponent<RectTransform>();
        }

        protected override void Initialize()
        {
            if (!rectTransform)
                rectTransform = this.FindTarget<RectTransform>();
        }

        protected override void OnStart()
        {
            this.start = rectTransform.anchoredPosition;
        }

        protected override sealed void Animate(float normalizedTime)
        {
            switch (this.animationType)
            {
                case AnimationComponent.AnimationType.FromTo:
                    rectTransform.anchoredPosition = Vector2.Lerp(this.from, this.to, normalizedTime);
                    break;
                case AnimationComponent.AnimationType.From:
                    // Begins at start plus the offset and ends at start; start (100, 0), from (0,
                    // −50) at t 0.5 gives (100, −25).
                    rectTransform.anchoredPosition = this.start + this.from * (1.0f - normalizedTime);
                    break;
                case AnimationComponent.AnimationType.To:
                    // Begins at start and ends at start plus the offset.
                    rectTransform.anchoredPosition = this.start + this.to * (normalizedTime);
                    break;
            }
        }
    }
}
