/*
 * Swaps the mouse cursor to a set texture while the pointer is over this UI element and puts the
 * earlier cursor back afterwards. Entering records the cursor and hotspot that UnityCursor
 * reported. Leaving, disabling while hovered, or losing application focus hands those saved values
 * back and clears them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
    public class HoverCursor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public Texture2D customCursor;
        public Vector2 cursorHotspot;

        private Texture2D _savedCursor;
        private Vector2 _savedHotspot;
        /// <summary>
        /// Set on enter and cleared on restore. OnDisable checks it so that disabling an element
        /// that was never hovered does not apply the empty saved cursor.
        /// </summary>
        private bool _pointerInside;

        public void OnPointerEnter(PointerEventData eventData)
        {
            _savedCursor = UnityCursor.currentCursor;
            _savedHotspot = UnityCursor.currentHotspot;
            UnityCursor.SetCursor(customCursor, cursorHotspot, CursorMode.Auto);
            _pointerInside = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            RestoreCursor();
        }

        private void RestoreCursor()
        {
            UnityCursor.SetCursor(_savedCursor, _savedHotspot, CursorMode.Auto);
            _savedCursor = null;
            _savedHotspot = Vector2.zero;
            _pointerInside = false;
        }

        private void OnDisable()
        {
            if (!_pointerInside)
            {
                return;
            }

            RestoreCursor();
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                RestoreCursor();
            }
        }
    }
}
