using System;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Base of the game's windows, such as building panels. A window registers with the
    /// WindowManager when it is created and takes a free cell of its placement grid, is announced
    /// as opened when it first shows, and gives its cell back when it is destroyed. Hidden windows
    /// stay registered, so they can be shown again; closing a window destroys it.
    /// </summary>
    public class WindowController : MonoBehaviour
    {
        /// <summary>
        /// Windows that are not closable stay open on Escape and on WindowManager.CloseAllWindows.
        /// </summary>
        public bool isClosable = true;

        /// <summary>
        /// Sounds for this window; an empty one falls back to the WindowManager's shared sound.
        /// </summary>
        [GameDataObjectProperty(typeof(AudioEvent))]
        public ThemedAudioEvent openedEvent = new ThemedAudioEvent(null);

        [GameDataObjectProperty(typeof(AudioEvent))]
        public ThemedAudioEvent closedEvent = new ThemedAudioEvent(null);

        public event Action OnFocus;
        public event Action OnFocusLost;

        /// <summary>
        /// A pinned window is left open when the unpinned windows are closed.
        /// </summary>
        public bool isPinned { get; private set; }

        public RectTransform rectTransform => (RectTransform)transform;

        private bool _focused;

        /// <summary>
        /// -1 while the window holds no grid cell.
        /// </summary>
        private int _gridSlot = -1;
        private int _cascade;

        /// <summary>
        /// The manager the window registered with; it is told when the window goes away.
        /// </summary>
        private WindowManager _windowManager;

        protected virtual void Awake()
        {
            _windowManager = ManagerBehaviour<WindowManager>.instance;
            if (!_windowManager)
                return;

            _windowManager.Add(this);
            // The offset is counted from the window's own position, which is that of the first
            // cell.
            rectTransform.anchoredPosition += (Vector2)_windowManager.GetGridPositionOffset(out _gridSlot, out _cascade);
        }

        protected virtual void Start()
        {
            if (_windowManager)
                _windowManager.OnWindowOpened(this);
        }

        protected virtual void OnDestroy()
        {
            if (_focused)
                FocusLost();

            if (!_windowManager)
                return;

            _windowManager.Remove(this);
            if (_gridSlot >= 0)
            {
                _windowManager.ReturnGridSlot(_gridSlot, _cascade);
                _gridSlot = -1;
            }
        }

        /// <summary>
        /// Brings the window to the front; the window that had the focus is told it lost it.
        /// </summary>
        public void Focus()
        {
            if (_windowManager)
                _windowManager.SetFocus(this);

            _focused = true;
            OnFocus?.Invoke();
        }

        public void FocusLost()
        {
            _focused = false;
            OnFocusLost?.Invoke();
        }

        public void SetPinned(bool pinned)
        {
            isPinned = pinned;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Hides the window while the edit mode just started from it runs, such as placing a
        /// module, and shows it again when that mode stops. With no edit mode running it stays.
        /// </summary>
        public void HideTillBuildModeDisabled()
        {
            foreach (var editMode in EditMode.editModes)
            {
                if (editMode.enabled)
                {
                    Hide();
                    editMode.modeDisabled += ShowWhenModeDisabled;
                }
            }
        }

        private void ShowWhenModeDisabled(EditMode editMode)
        {
            editMode.modeDisabled -= ShowWhenModeDisabled;
            // The window may have been closed meanwhile.
            if (this)
                Show();
        }

        /// <summary>
        /// Plays the closed sound and destroys the window, whether or not it is closable.
        /// </summary>
        public void CloseWindow()
        {
            if (_windowManager)
                _windowManager.OnWindowClosed(this);

            Destroy(gameObject);
        }
    }
}
