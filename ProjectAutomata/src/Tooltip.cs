using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// The single shared tooltip that OpenTooltipBase fills with content made from a prefab. It
    /// follows the object it was opened for and closes itself when that object goes away.
    /// </summary>
    public class Tooltip : MonoBehaviour
    {
        /// <summary>
        /// Content prefabs are loaded from this Resources folder by name.
        /// </summary>
        private const string CONTENT_PREFABS_PATH = "Tooltips/";

        public static Tooltip instance { get; private set; }

        public RectTransform contentParent;
        public CanvasGroup canvasGroup;

        private GameObject _owner;
        private GameObject _content;
        private float _fadeTime;
        private float _fadeStartTime;

        public static GameObject LoadContentPrefab(string prefabName)
        {
            return Resources.Load<GameObject>(CONTENT_PREFABS_PATH + prefabName);
        }

        /// <summary>
        /// Only the first instance is kept. It starts hidden, so it must be active in the scene for
        /// Awake to register it.
        /// </summary>
        private void Awake()
        {
            if (instance && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }

        public void OpenAndSetContent(GameObject owner, GameObject content)
        {
            _owner = owner;
            gameObject.SetActive(true);
            SetContent(content);
            UpdatePosition();
        }

        /// <summary>
        /// The previous content is destroyed, since each call brings a freshly made one.
        /// </summary>
        public void SetContent(GameObject content)
        {
            if (_content && _content != content)
                Destroy(_content);

            _content = content;
            if (_content)
                _content.transform.SetParent(contentParent ? contentParent : transform, false);
        }

        /// <summary>
        /// Fades from transparent to opaque over the given seconds of real time.
        /// </summary>
        public void FadeIn(float fadeTime)
        {
            _fadeTime = fadeTime;
            _fadeStartTime = Time.unscaledTime;
            UpdateFade();
        }

        public void Disable()
        {
            if (_content)
                Destroy(_content);
            _content = null;
            _owner = null;
            gameObject.SetActive(false);
        }

        private void Update()
        {
            if (!_owner || !_owner.activeInHierarchy)
            {
                Disable();
                return;
            }

            UpdateFade();
            UpdatePosition();
        }

        private void UpdateFade()
        {
            if (!canvasGroup)
                return;

            canvasGroup.alpha = _fadeTime > 0f ? Mathf.Clamp01((Time.unscaledTime - _fadeStartTime) / _fadeTime) : 1f;
        }

        /// <summary>
        /// UI owners are already in screen space; world owners are projected through the main
        /// camera.
        /// </summary>
        private void UpdatePosition()
        {
            if (!_owner)
                return;

            if (_owner.transform is RectTransform)
                transform.position = _owner.transform.position;
            else if (Camera.main)
                transform.position = Camera.main.WorldToScreenPoint(_owner.transform.position);
        }
    }
}
