using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata
{
    /// <summary>
    /// A horizontal bar filled to a percentage between 0 and 1. Pressing or dragging across it
    /// sets the percentage from the pointer's position, so it also serves as a slider.
    /// </summary>
    public class ProgressbarUI : MonoBehaviour, IPointerDownHandler, IDragHandler
    {
        public Image fill;

        [SerializeField]
        [Range(0f, 1f)]
        private float _percentage;

        /// <summary>
        /// Values outside 0..1 are clamped.
        /// </summary>
        public float percentage
        {
            get => _percentage;
            set
            {
                _percentage = Mathf.Clamp01(value);
                if (fill)
                {
                    fill.fillAmount = _percentage;
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            SetFromPointer(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            SetFromPointer(eventData);
        }

        /// <summary>
        /// The left edge of the bar is 0 and the right edge 1.
        /// </summary>
        private void SetFromPointer(PointerEventData eventData)
        {
            var rectTransform = (RectTransform)transform;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, null, out var localPoint);
            percentage = Mathf.InverseLerp(rectTransform.rect.xMin, rectTransform.rect.xMax, localPoint.x);
        }
    }
}
