/*
 * Animates only the alpha of a UI Graphic's color, keeping its RGB. RequireComponent ensures a
 * Graphic exists on the object. Reset picks the target through FindTarget, and Initialize falls
 * back to the object's own Graphic. The alpha recorded in OnStart is the start point for To and
 * the end point for From.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    [RequireComponent(typeof(Graphic))]
    public class GraphicAlphaAnimator : AnimationComponent
    {

        public float from;
        public float to;
        public Graphic graphic;

        private float start;

        private void Reset()
        {
            graphic = this.FindTarget<Graphic>();
        }

        protected override void Initialize()
        {
            if (!graphic)
                graphic = GetComponent<Graphic>();
        }

        protected override void OnStart()
        {
            this.start = graphic.color.a;
        }

        protected override void Animate(float normalizedTime)
        {
            // Color is a struct, so it is copied, its alpha changed, and the copy written back.
            Color c = graphic.color;
            switch (this.animationType)
            {
                case AnimationComponent.AnimationType.FromTo:
                    c.a = Mathf.Lerp(this.from, this.to, normalizedTime);
                    break;
                case AnimationComponent.AnimationType.To:
                    c.a = Mathf.Lerp(this.start, this.to, normalizedTime);
                    break;
                case AnimationComponent.AnimationType.From:
                    c.a = Mathf.Lerp(this.from, this.start, normalizedTime);
                    break;
            }
            // Writes the color back even when animationType matches no case, leaving it unchanged.
            graphic.color = c;

        }
    }
}
