/*
 * Shows short floating text popups at world positions, projecting them to screen space every
 * frame. Awake sets the static instance and fills a pool with inactive prefab copies parented
 * here. DisplayMessage takes an instance from the pool and fills it, then either queues it as
 * delayed or activates it. Update counts delays down and advances each active popup along
 * targetOffset. Finished popups go back to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class TextPopupManager : MonoBehaviour
    {
        public static TextPopupManager instance;
        
        [FormerlySerializedAs("TextPopupPrefab")]
        public PopupMessage textPopupPrefab;
        [FormerlySerializedAs("PopupMessages")]
        public List<PopupMessage> popupMessages;
        [FormerlySerializedAs("Delayed")]
        public List<PopupMessage> delayed;
        [FormerlySerializedAs("AnimationTime")]
        public float animationTime;
        [FormerlySerializedAs("TargetOffset")]
        public Vector3 targetOffset;
        [FormerlySerializedAs("TransparencyCurve")]
        public AnimationCurve transparencyCurve;
        [FormerlySerializedAs("YPositionCurve")]
        public AnimationCurve yPositionCurve;

        [FormerlySerializedAs("RedColor")]
        public Color redColor;
        [FormerlySerializedAs("GreenColor")]
        public Color greenColor;

        private Camera _mainCamera;

        private List<PopupMessage> _pool;

        /// <summary>
        /// Sets both the initial pool size and the batch added each time the pool runs dry, and the
        /// starting capacity of all three lists.
        /// </summary>
        public int initialPoolCapacity = 1024;
        
        /// <summary>
        /// Drops the message quietly in camera modes other than locked and top-down.
        /// </summary>
        public void DisplayMessage(Vector3 startPosition, string text, Color c, float delay = 0f)
        {
            // Nothing is taken from the pool when the camera mode forbids popups.
            if (!CanShowPopup())
                return;

            if (_pool.Count == 0)
            {
                // An empty pool grows by another full batch.
                GrowPool(initialPoolCapacity);
            }

            // Takes from the end so removal does not shift the list.
            PopupMessage popMessage = _pool[_pool.Count - 1];
            _pool.RemoveAt(_pool.Count - 1);

            popMessage.startPosition = startPosition;
            popMessage.text.text = text;
            popMessage.text.color = c;
            // Pooled instances keep their last state, so progress is reset here.
            popMessage.state = 0;
            
            Vector3 newPos = _mainCamera.WorldToScreenPoint(startPosition);
            // WorldToScreenPoint puts camera distance in z; it is zeroed so the UI element stays
            // flat.
            newPos.z = 0;
            popMessage.transform.position = newPos;
            
            if (delay > 0f)
            {
                // The delay uses the same units as state, fractions of animationTime, not seconds.
                popMessage.delay = delay;
                delayed.Add(popMessage);
                return;
            }
            
            popMessage.gameObject.SetActive(true);
            popupMessages.Add(popMessage);

        }

        private void GrowPool(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                // Instances are parented to this manager and start inactive until displayed.
                PopupMessage pup = Instantiate(textPopupPrefab, transform);
                pup.gameObject.SetActive(false);
                _pool.Add(pup);
            }
            
        }
        
        private bool CanShowPopup() =>
            ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.LOCKED ||
            ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.TOPDOWN;

        private void Awake()
        {
            // A static reference; if several managers awaken, the last one wins.
            instance = this;

            popupMessages = new List<PopupMessage>(initialPoolCapacity);
            delayed = new List<PopupMessage>(initialPoolCapacity);
            _pool = new List<PopupMessage>(initialPoolCapacity);

            GrowPool(initialPoolCapacity);
            _mainCamera = Camera.main;
        }

        private void Update()
        {
            // Progress per frame as a fraction of animationTime, using unscaled time so a paused
            // game still animates; animationTime 2 and a 0.016 s frame give 0.008. A delay of 0.5
            // therefore lasts one second.
            float timeDelta = (1.0f / animationTime) * Time.unscaledDeltaTime;

            // Iterates backwards so RemoveAt does not skip the next entry.
            for (int i = delayed.Count - 1; i >= 0; --i)
            {
                PopupMessage message = delayed[i];
                message.delay -= timeDelta;
                if (message.delay <= 0f)
                {
                    delayed.RemoveAt(i);
                    // A promoted message is advanced in the loop below during this same frame.
                    popupMessages.Add(message);
                    message.gameObject.SetActive(true);
                }
            }

            for (int i = popupMessages.Count - 1; i >= 0; --i)
            {
                PopupMessage popUp = popupMessages[i];

                popUp.state += timeDelta;
                // Once state reaches 1 the popup is hidden and returned to the pool instead of
                // destroyed.
                if (popUp.state >= 1f)
                {
                    popupMessages.RemoveAt(i);
                    popUp.gameObject.SetActive(false);
                    _pool.Add(popUp);
                    continue;
                }

                // Moves linearly from the start position along targetOffset; state 0.5 places it
                // halfway.
                Vector3 current =  popUp.startPosition + targetOffset * popUp.state;
                Vector3 newPos = _mainCamera.WorldToScreenPoint(current);
                newPos.z = 0f;
                popUp.transform.position = newPos;
            }
            
        }
    }
}
