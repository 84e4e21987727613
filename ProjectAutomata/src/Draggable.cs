using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata
{
    // This component allows a RectTransform to be draggable accross its parent
    // The reason to implement this manually is because we need to implement top
    // left anchors and fixed positioning from the start (the desired behaviour
    // cannot be easily achieved with the Unity's Editor UI)
    public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler
    {
        public RectTransform target;
        public bool clampPosition = true;

        private Vector2 _dragOffset;

        /// <summary>
        /// Keeps the target's rect inside its parent's rect in local space; for example, if the
        /// parent spans -400..400 and the target -50..50, x is held between -350 and 350.
        /// </summary>
        private void ClampPosition()
        {
            var parentRect = ((RectTransform)target.parent).rect;
            var rect = target.rect;
            var min = parentRect.min - rect.min;
            var max = parentRect.max - rect.max;

            var position = target.localPosition;
            position.x = Mathf.Clamp(position.x, min.x, max.x);
            position.y = Mathf.Clamp(position.y, min.y, max.y);
            target.localPosition = position;
        }

        #region Unity Interface Implementation

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Saves where the pointer grabbed the target so it does not jump to the pointer
            // position while dragging.
            _dragOffset = eventData.position - (Vector2)target.position;
        }

        public void OnDrag(PointerEventData eventData)
        {
            target.position = eventData.position - _dragOffset;
            if(clampPosition)
                ClampPosition();
        }

        #endregion Unity Interface Implementation
    }
}
