/*
 * Holds the state of a confirm-or-cancel popup anchored to a world position. Show stores an opaque
 * context and a refund amount and marks the popup visible. Confirm or Cancel closes it and reports
 * the choice through popupClosed, and LateUpdate keeps the popup rect on screen above its target.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    public class ConfirmationPopup : MonoBehaviour
    {
        [SerializeField] private RectTransform _popupRect;
        [SerializeField] private float _yOffset;

        public bool visible { get; private set; }

        private int _refundedAmount;
        /// <summary>
        /// Setting the amount also refreshes refundedAmountUiString through Currency.ToString, so
        /// the number and its display text stay in step.
        /// </summary>
        public int refundedAmount
        {
            get { return _refundedAmount; }
            set
            {
                _refundedAmount = value; 
                refundedAmountUiString = Currency.ToString(_refundedAmount);
            }
        }

        public string refundedAmountUiString { get; private set; }
        public Vector3 targetPosition { get; set; }
        public object context { get; private set; }

        public event Action<bool> popupClosed;

        public void Show(object context, Vector3 targetPosition, int refundedAmount)
        {
            this.context = context;
            this.refundedAmount = refundedAmount;
            this.targetPosition = targetPosition;
            visible = true;
        }

        public void Confirm()
        {
            Close(confirmed: true);
        }

        public void Cancel()
        {
            Close(confirmed: false);
        }

        private void Close(bool confirmed)
        {
            // The popup is marked closed before the event fires, and the context is cleared
            // afterwards so handlers can still read it.
            visible = false;
            popupClosed?.Invoke(confirmed);
            // If a handler calls Show again during the event, visible is true again and the new
            // context is kept.
            if (!visible)
                context = null;
        }

        /// <summary>
        /// Projects the target to screen space and clamps the x centre to at least half the width
        /// from each edge. It raises y by _yOffset and caps it at the screen height minus height
        /// plus offset; with height 100 and offset 20 on a 1080-pixel screen, y is capped at 960.
        /// Passing a null camera converts as for a screen-space overlay canvas.
        /// </summary>
        private void LateUpdate()
        {
            if (!_popupRect || !visible)
                return;

            var targetCamera = ManagerBehaviour<CameraManager>.instance.targetCamera;
            var size = _popupRect.sizeDelta;
            
            var screenPos = RectTransformUtility.WorldToScreenPoint(targetCamera, targetPosition);
            screenPos.x = Mathf.Clamp(screenPos.x, size.x * 0.5f, Screen.width - size.x * 0.5f);
            screenPos.y = Mathf.Clamp(screenPos.y + _yOffset, 0, Screen.height - (size.y + _yOffset));

            RectTransformUtility.ScreenPointToLocalPointInRectangle(_popupRect.parent as RectTransform, screenPos, null, out var localPos);
            _popupRect.localPosition = localPos;
        }
    }
}
