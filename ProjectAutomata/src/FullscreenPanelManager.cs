using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Manages fullscreen panels across the game.
    /// </summary>
    public class FullscreenPanelManager : ManagerBehaviour<FullscreenPanelManager>, IGameSpeedOverride
    {
        /// <summary>
        /// One inspector-configured fullscreen panel; id must be non-empty and unique or it is
        /// skipped at startup.
        /// </summary>
        [Serializable]
        public class FullscreenPanelConfigEntry
        {
            public string id = "Panel";
            public RectTransform panel;

            [GameDataObjectProperty(typeof(InputButton))]
            public InputButton toggleInputButton;
            public bool canCloseWithEscape = true;

            public bool pauseGame;

            [GameDataObjectProperty(typeof(AudioEvent))]
            public ThemedAudioEvent openAudioClip;

            [GameDataObjectProperty(typeof(AudioEvent))]
            public ThemedAudioEvent closeAudioClip;

            public bool lockQuickSaveLoad;

            public bool lockInput;
        }

        [SerializeField]
        private FullscreenPanelConfigEntry[] _entries;

        private readonly Dictionary<string, FullscreenPanelConfigEntry> _entriesById = new Dictionary<string, FullscreenPanelConfigEntry>();

        /// <summary>
        /// Event signature for fullscreen panel events.
        /// </summary>
        /// <param name="id">Unique identifier of the fullscreen panel.</param>
        /// <param name="panel">Panel that was acted upon.</param>
        /// <param name="pause">Whether the fullscreen panel also wants to pause the game while opened.</param>
        public delegate void FullscreenPanelEventHandler(string id, RectTransform panel, bool pause);

        /// <summary>
        /// This event is called whenever a panel is opened.
        /// </summary>
        public event FullscreenPanelEventHandler panelOpened;

        /// <summary>
        /// This event is called whenever a panel is closed.
        /// </summary>
        public event FullscreenPanelEventHandler panelClosed;

        /// <summary>
        /// Null or empty means no panel is open; only one panel is open at a time.
        /// </summary>
        private string _openPanelId;

        /// <summary>
        /// Open a fullscreen panel.
        /// </summary>
        /// <param name="id">Unique identifier of the panel that should be opened, must not be null or empty.</param>
        /// <param name="closeCurrentlyOpenPanel">Specify 'true' to close a currently open panel (if any) first, otherwise setting this 'false' will block opening the panel while any other panel is open.</param>
        /// <exception cref="ArgumentNullException"><paramref name="id"/> is either null or empty.</exception>
        public void OpenPanel(string id, bool closeCurrentlyOpenPanel)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }
            if (!_entriesById.TryGetValue(id, out FullscreenPanelConfigEntry entry))
            {
                Debug.LogError($"Requested to open fullscreen panel with unregistered id '{id}'.");
                return;
            }
            IFullscreenPanel panel = GetPanel(id);
            // A panel component may refuse to open; nothing is closed in that case.
            if (panel != null && !panel.CanOpen())
            {
                return;
            }
            if (closeCurrentlyOpenPanel)
            {
                // Closing first releases the old panel's quicksave and input locks before the new
                // panel takes its own.
                ClosePanel();
            }
            else if (IsAnyPanelOpen())
            {
                return;
            }
            SetPanelState(id, true);
            if (entry.lockQuickSaveLoad)
            {
                ManagerBehaviour<QuicksaveManager>.instance.Lock();
            }
            if (entry.lockInput)
            {
                InputManager.instance.LockInput();
            }
            // Any active edit mode is stopped whenever a panel opens.
            EditMode.StopEditModes(null);
        }

        /// <summary>
        /// Open a fullscreen panel, closing any other open fullscreen panel first.
        /// </summary>
        /// <param name="id">Unique identifier of the panel that should be opened, must not be null or empty.</param>
        /// <exception cref="ArgumentNullException"><paramref name="id"/> is either null or empty.</exception>
        public void OpenPanel(string id)
        {
            OpenPanel(id, true);
        }

        /// <summary>
        /// Closes the currently open fullscreen panel (if any).
        /// </summary>
        public void ClosePanel()
        {
            if (!IsAnyPanelOpen())
            {
                return;
            }
            // Locks are released only for the entry that took them, keeping Lock and Unlock calls
            // paired.
            if (_entriesById.TryGetValue(_openPanelId, out FullscreenPanelConfigEntry entry))
            {
                if (entry.lockQuickSaveLoad)
                {
                    ManagerBehaviour<QuicksaveManager>.instance.Unlock();
                }
                if (entry.lockInput)
                {
                    InputManager.instance.UnlockInput();
                }
            }
            // Runs after unlocking so panelClosed listeners already see input and quicksave
            // unlocked.
            SetPanelState(_openPanelId, false);
        }

        /// <summary>
        /// Specify whether the panel with the provided id is currently open.
        /// </summary>
        /// <param name="id">Unique identifier of the panel to query for, must not be null or empty.</param>
        /// <returns>'true' when the panel with the specified id is currently open, 'false' otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="id"/> is either null or empty.</exception>
        public bool IsPanelOpen(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }
            return _openPanelId == id;
        }

        /// <summary>
        /// Specify whether any panel is currently open.
        /// </summary>
        /// <returns>'true' when there is any panel currently open, 'false' otherwise.</returns>
        public bool IsAnyPanelOpen()
        {
            return !string.IsNullOrEmpty(_openPanelId);
        }

        /// <summary>
        /// Gets the fullscreen panel by its unique id.
        /// </summary>
        /// <param name="id">Unique identifier of the panel to query for, must not be null.</param>
        /// <returns>The fullscreen panel, if a panel with the provided id is registered and has a <see cref="IFullscreenPanel"/> component in its root game object, otherwise 'null'.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="id"/> is null.</exception>
        public IFullscreenPanel GetPanel(string id)
        {
            GameObject go = GetPanelGameObject(id);
            if (go == null)
            {
                return null;
            }
            return go.GetComponent<IFullscreenPanel>();
        }

        /// <summary>
        /// Gets the fullscreen panel by its unique id.
        /// </summary>
        /// <param name="id">Unique identifier of the panel to query for, must not be null.</param>
        /// <returns>The GameObject containing the fullscreen panel on success, 'null' otherwise.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="id"/> is null.</exception>
        public GameObject GetPanelGameObject(string id)
        {
            if (_entriesById.TryGetValue(id, out FullscreenPanelConfigEntry entry))
            {
                return entry.panel.gameObject;
            }
            return null;
        }

        // IGameSpeedOverride implementation
        public bool OverrideSpeedLevel(int currentSpeedLevel, out int speedLevel)
        {
            // -1 is returned when the speed is not overridden; a pausing panel returns true with
            // -1.
            speedLevel = -1;
            if (IsAnyPanelOpen())
            {
                FullscreenPanelConfigEntry entry = _entriesById[_openPanelId];
                if (entry.pauseGame)
                {
                    return true;
                }
            }
            return false;
        }
        
        private void SetPanelState(string id, bool active)
        {
            FullscreenPanelConfigEntry entry = _entriesById[id];
            entry.panel.gameObject.SetActive(active);
            if (active)
            {
                _openPanelId = id;
                OnPanelOpened(id, entry.panel, entry.pauseGame);
                // Open and close sounds are optional; an unset clip is skipped.
                if (entry.openAudioClip.value != null)
                {
                    SoundManager.instance.PlayOneShot(entry.openAudioClip, default, GameOptions.soundUiVolume);
                }
            }
            else
            {
                // Cleared before the closed event so listeners see no panel open.
                _openPanelId = null;
                OnPanelClosed(id, entry.panel, entry.pauseGame);
                if (entry.closeAudioClip.value != null)
                {
                    SoundManager.instance.PlayOneShot(entry.closeAudioClip, default, GameOptions.soundUiVolume);
                }
            }
        }

        private void OnPanelOpened(string id, RectTransform panel, bool pause)
        {
            panelOpened?.Invoke(id, panel, pause);
            ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new FullscreenPanelOpenEvent(panel.gameObject));
        }

        private void OnPanelClosed(string id, RectTransform panel, bool pause)
        {
            panelClosed?.Invoke(id, panel, pause);
        }

        private bool CanHandleHotkeys()
        {
            // Hotkeys are ignored during the tutorial, while input is locked, while typing into
            // UI, and while the main menu is shown.
            return !ManagerBehaviour<TutorialManager>.instance.isTutorialActive &&
                   !InputManager.IsInputLocked && !Utils.IsInputtingTextToUI() &&
                   (CachedManagerBehaviour<MainMenu>.instance == null || !CachedManagerBehaviour<MainMenu>.instance.isShown);
        }

        protected override void InitializeSingletonInstance()
        {
            for (int i = 0; i < _entries.Length; i++)
            {
                FullscreenPanelConfigEntry entry = _entries[i];
                if (string.IsNullOrEmpty(entry.id))
                {
                    Debug.LogError($"Empty fullscreen panel id at index {i}");
                }
                else if (_entriesById.ContainsKey(entry.id))
                {
                    Debug.LogError($"Duplicated fullscreen panel id '{entry.id}' at index {i}");
                }
                else
                {
                    _entriesById[entry.id] = entry;
                }
            }

            var escapeControl = ManagerBehaviour<EscapeControl>.instance;
            // Priority 500. Returns true while any panel is open, so escape is consumed even by a
            // panel that cannot be closed with it.
            escapeControl.RegisterHandler(delegate
            {
                if (IsAnyPanelOpen())
                {
                    if (_entriesById[_openPanelId].canCloseWithEscape)
                    {
                        ClosePanel();
                    }
                    return true;
                }
                return false;
            }, 500);

            // The panels' own toggle buttons are passed to the default blocker, removed again in
            // OnDestroy with the same set.
            InputButton[] ourButtons = _entries
                .Where(e => e.toggleInputButton)
                .Select(e => e.toggleInputButton)
                .ToArray();
            InputManager.instance.SetBlockHandler(InputManager.defaultBlocker, ourButtons);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            InputButton[] ourButtons = _entries
                .Where(e => e.toggleInputButton)
                .Select(e => e.toggleInputButton)
                .ToArray();
            InputManager.instance.RemoveBlockHandler(InputManager.defaultBlocker, ourButtons);
        }

        private void Update()
        {
            if (!CanHandleHotkeys())
            {
                return;
            }
            foreach (FullscreenPanelConfigEntry entry in _entries)
            {
                if (entry.toggleInputButton)
                {
                    // The same button closes its panel if open, or opens it and replaces any other
                    // open panel.
                    if (InputManager.GetButtonDown(entry.toggleInputButton))
                    {
                        if (IsPanelOpen(entry.id))
                        {
                            ClosePanel();
                        }
                        else
                        {
                            OpenPanel(entry.id);
                        }
                    }
                }
            }
        }
    }
}
