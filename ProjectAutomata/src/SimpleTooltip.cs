/*
 * A single shared text tooltip that follows a UI element, a collider or any scene object. The
 * first instance to wake becomes instance, keeps its parent canvas across scene loads and hides
 * itself; later duplicates destroy themselves. OpenTooltip sets the text, color scheme, target and
 * offset, then activates the tooltip. OnEnable keeps it transparent for one frame, after which
 * each Update places it above or below the target with an arrow pointing at it. Update closes the
 * tooltip once the target is gone or inactive.
 */
using System.Collections.Generic;
using TMPro;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class SimpleTooltip : MonoBehaviour
    {
        [SerializeField]
        private RectTransform arrow;

        [Header("Color targets")]
        [SerializeField]
        private Image background;
        [SerializeField]
        private List<SVGImage> outlineImages;

        [Header("Colors")]
        [SerializeField]
        private Color greyColor;
        [SerializeField]
        private Color creamColor;       
        public static SimpleTooltip instance;
        public TextMeshProUGUI Text;
        public Transform Context { get; private set; }
        private Vector3 currentOffset;
        private CanvasGroup groupData;
        /// <summary>
        /// Fetches the CanvasGroup on first use and caches it; the Unity null check also refetches
        /// it if the cached component was destroyed.
        /// </summary>
        CanvasGroup group => !groupData ? groupData = GetComponent<CanvasGroup>() : groupData;
        private Vector3 arrowStartPos;
        private Canvas canvasParent;

        /// <summary>
        /// Does nothing until an instance has woken; null or empty text closes the tooltip rather
        /// than opening a blank one.
        /// </summary>
        public static void OpenTooltip(string text, Transform context, Vector3 offset,bool setColorToCream = false)
        {
            if (!instance)
                return;

            if (string.IsNullOrEmpty(text))
            {
                CloseTooltip();
                return;
            }

            instance.SetText(text);
            instance.Context = context;
            instance.currentOffset = offset;

            if (setColorToCream)
                instance.SetColorToCream();
            else
                instance.SetColorToDefault();

            instance.gameObject.SetActive(true);
        }

        public static void CloseTooltip()
        {
            if (instance != null && instance.gameObject != null)
            {
                instance.gameObject.SetActive(false);
            }
        }

        public void SetText(string text)
        {
            if (Text != null)
            {
                Text.text = text;
            }
        }



        /// <summary>
        /// The two color schemes are inverses: the default uses a grey background with cream text
        /// and outlines, and the cream scheme swaps them.
        /// </summary>
        private void SetColorToDefault()
        {
            background.color = greyColor;
            Text.color = creamColor;

            foreach (var item in outlineImages)
            {
                item.color = creamColor;
            }
        }

        private void SetColorToCream()
        {
            background.color = creamColor;
            Text.color = greyColor;

            foreach (var item in outlineImages)
            {
                item.color = greyColor;
            }
        }

        void OnEnable()
        {
            // If UI transform is created while in constructor - we need to wait for rect transform to setup otherwise glitch is noticable
            waitFirst = true;
            // Alpha 0 hides the tooltip until Update has positioned it on a later frame.
            group.alpha = 0f;
        }

        void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
            }
            else
            {
                instance = this;
                canvasParent = gameObject.GetComponentInParent<Canvas>();
                // The whole parent canvas is kept across scene loads, so the tooltip survives
                // along with it.
                DontDestroyOnLoad(canvasParent);

                gameObject.SetActive(false);
                // The arrow's original local position is the base that horizontal clamping shifts
                // from.
                arrowStartPos = arrow.localPosition;
            }
        }

        bool waitFirst;
        void Update()
        {
            // A destroyed or inactive target closes the tooltip; the == null test also catches
            // destroyed Unity objects.
            if (Context == null || !Context.gameObject.activeInHierarchy)
            {
                CloseTooltip();
                return;
            }

            // On the first frame after enabling, only the flag is cleared; the tooltip stays
            // transparent and is placed from the next frame on.
            if (waitFirst)
            {
                waitFirst = false;
                return;
            }

            group.alpha = 1f;
            transform.position = GetCurrentPosition();
        }

        /// <summary>
        /// UI targets use their position directly as screen pixels, objects with a Collider use the
        /// center of its bounds, and other objects use their transform position; the latter two are
        /// projected through the main camera. For world targets the offset is added before
        /// projection, so it is in world units there and in pixels for UI targets.
        /// </summary>
        private Vector3 GetCurrentPosition()
        {
            if (Context is RectTransform)
                return ClampPos(Context.position + currentOffset);

            var collider = Context.GetComponent<Collider>();
            if (collider != null)
                return ClampPos(Camera.main.WorldToScreenPoint(collider.bounds.center + currentOffset));

            return ClampPos(Camera.main.WorldToScreenPoint(Context.transform.position + currentOffset));
        }

        private Vector3 ClampPos(Vector3 p)
        {
            RectTransform rt = (RectTransform)this.transform;

            Vector2 size = rt.sizeDelta; // tooltip size


            // The fitting box is the tooltip size plus half the target's size, with at least 20
            // pixels per axis, so the tooltip clears the target. A 200x80 tooltip over a 60x30
            // button adds 30x20, giving 230x100.
            if (Context is RectTransform contextRT)
            {
                Vector2 targetHalfSize = contextRT.sizeDelta * 0.5f;

                size += new Vector2(Mathf.Max(targetHalfSize.x, 20f), Mathf.Max(targetHalfSize.y, 20f));
            }
            else
            {
                size += new Vector2(20f, 20f);
            }

            Vector2 halfSize = size * 0.5f;

            // The tooltip goes above when the space above p, minus the box height, still exceeds
            // the box height: with a box height of 100 on a 1080-pixel screen, it goes above while
            // p.y is below 880.
            bool hasScreenSpaceToFit = size.y < Screen.height - p.y - size.y;

            Vector3 arrowPos = arrowStartPos;

            // Above the target, the tooltip is raised by half the box plus the arrow height, and
            // the arrow sits on its bottom edge. Below, both are mirrored and the arrow is turned
            // 180 degrees.
            if (hasScreenSpaceToFit) // side of the screen to the bottom
            {
                p.y += halfSize.y + arrow.sizeDelta.y;
                arrowPos.y = -rt.sizeDelta.y * 0.5f;
            }
            else // Side of the screen to on the top of the screen
            {
                p.y -= halfSize.y + arrow.sizeDelta.y;
                arrowPos.y = rt.sizeDelta.y * 0.5f;
            }

            float screenStart = p.x - halfSize.x;
            float screenEnd = p.x + halfSize.x;
            // Overflow slides the tooltip back on screen and moves the arrow the opposite way by
            // the same amount so it still points at the target, stopping two arrow widths short of
            // the edge. A box of half-width 115 at x 1900 on a 1920 screen overflows by 95, so the
            // tooltip moves left 95 and the arrow right 95.
            if (screenEnd > Screen.width)
            {
                float diff = screenEnd - Screen.width;
                p.x -= diff;
                float a = Mathf.Clamp(arrowStartPos.x + diff, -100000f, halfSize.x - (arrow.sizeDelta.x * 2f));
                arrowPos.x = a;
            }
            if (screenStart < 0f)
            {
                screenStart *= -1;
                p.x += screenStart;
                float a = Mathf.Clamp(arrowStartPos.x - screenStart, -halfSize.x + (arrow.sizeDelta.x * 2f), 100000f);
                arrowPos.x = a;
            }

            arrow.localPosition = arrowPos;
            arrow.localRotation = hasScreenSpaceToFit ? Quaternion.identity : Quaternion.Euler(0f, 0f, 180f);

            // Depth from WorldToScreenPoint is dropped so the result is a flat screen position.
            p.z = 0f;
            return p;
        }
    }
}
