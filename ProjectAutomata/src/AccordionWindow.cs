/*
 * Animates a UI panel between its starting height and zero. Start records that height and marks
 * the panel open. ToggleState flips the target and shows or hides an optional child. Each frame,
 * Update eases the height toward the target.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class AccordionWindow : MonoBehaviour
    {
        public RectTransform rectTransform;

        public bool accordionState;
        public GameObject disableOnCompacted;
        float initialHeight;
        public float speed = 0.75f;

        public void Start()
        {
            initialHeight = rectTransform.sizeDelta.y;
            accordionState = true;
        }

        public void ToggleState()
        {
            accordionState = !accordionState;
            if (disableOnCompacted != null)
                disableOnCompacted.SetActive(accordionState);
        }

        public void Update()
        {
            // Calculate desired height (0 if off, initialHeight if on)
            float desiredHeight = accordionState ? initialHeight : 0f;
            // speed is a per-frame Lerp fraction, so the height closes a share of the remaining
            // gap each frame: at 0.75, a 100-unit gap becomes 25, then 6.25.
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, Mathf.Lerp(rectTransform.sizeDelta.y, desiredHeight, speed));
        }
    }
}
