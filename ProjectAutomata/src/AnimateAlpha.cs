/*
 * Sets a UI graphic's opacity from a curve sampled at unscaled time, so the fade keeps running
 * while the game's time scale is paused.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class AnimateAlpha : MonoBehaviour
    {
        [SerializeField]
        private AnimationCurve alphaCurve;

        [SerializeField]
        private Graphic graphic;

        /// <summary>
        /// Cached at Start so the RGB channels stay fixed; only alpha is overwritten each frame.
        /// </summary>
        private Color color;

        void Start()
        {
            color = graphic.color;
        }

        void Update()
        {
            color.a = alphaCurve.Evaluate(Time.unscaledTime);
            graphic.color = color;
        }
    }
}
