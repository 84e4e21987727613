/*
 * Draws an on-screen marker for a tutorial target. Each late update it shows or hides its graphics
 * according to the visible flag, moves to the target's screen point, and turns to point outward
 * when near the top or bottom border. The manager assigns target and visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class TargetIndicator : MonoBehaviour
    {
        /// <summary>
        /// Fraction of the screen height treated as the top and bottom border; divided by the
        /// aspect ratio for the side borders.
        /// </summary>
        [SerializeField, Range(0f, 0.5f)]
        private float _edge = 0.15f;

        private Camera _mainCamera;
        private IEnumerable<Graphic> _graphics;

        public TutorialObjectiveTarget target { get; set; }
        public bool visible { get; set; }

        private void UpdatePosition()
        {
            var anchor = target.indicatorAnchor;
            Vector2 screenPosition;
            if (anchor is RectTransform)
                screenPosition = anchor.position;
            else
                screenPosition = RectTransformUtility.WorldToScreenPoint(_mainCamera, anchor.position);
            transform.position = screenPosition;
        }

        private void UpdateRotation()
        {
            var screenPosition = ((RectTransform)transform).position;
            screenPosition.x /= Screen.width;
            screenPosition.y /= Screen.height;
            float edge = _edge;
            // Dividing by aspect keeps the side border as many pixels wide as the top border is
            // tall; with 0.15 and aspect 16/9, xEdge is about 0.084.
            float xEdge = edge / _mainCamera.aspect;
            if (screenPosition.y > edge && screenPosition.y < 1f - edge)
            {
                // Don't rotate over vertical edges
                transform.rotation = Quaternion.identity;
                return;
            }
            int y = (int)Mathf.Sign(screenPosition.y - 0.5f);
            int x = 0;
            if (screenPosition.x < xEdge || screenPosition.x > 1f - xEdge)
            {
                // Rotate over vertical edges
                x = (int)Mathf.Sign(screenPosition.x - 0.5f);
            }
            // Corners point diagonally: top right gives atan2(1,1)=45, minus 90 is -45; bottom
            // left gives -135-90 = -225. Without a side edge the marker points up at the top (0)
            // or down at the bottom (180).
            float angle = 0f;
            if (x != 0)
            {
                angle = Mathf.Rad2Deg * Mathf.Atan2(y, x) - 90f;
            }
            else if (y < 0)
            {
                angle = 180f;
            }
            transform.eulerAngles = new Vector3(0, 0, angle);
        }

        #region Unity Interface Implementation

        private void Awake()
        {
            _mainCamera = Camera.main;
            _graphics = GetComponentsInChildren<Graphic>();
        }

        private void LateUpdate()
        {
            // Unity's null check also skips targets that were destroyed.
            if (!target)
                return;
            foreach (var graphic in _graphics)
                graphic.enabled = visible;
            UpdatePosition();
            UpdateRotation();
        }

        #endregion Unity Interface Implementation
    }
}
