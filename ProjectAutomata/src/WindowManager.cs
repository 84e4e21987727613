/*
 * Keeps a registry of WindowController instances, tracks the focused one, and hands out grid
 * placement slots for new windows. Windows register through Add and Remove. GetGridPositionOffset
 * reserves a slot and cascade pair, which must later be freed with ReturnGridSlot. Start hooks up
 * the Escape handler and the hide, show and building-panel events. The open and close hooks play
 * themed sounds, falling back to the manager's defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class WindowManager : ManagerBehaviour<WindowManager>
    {
        private IList<WindowController> _windows = new List<WindowController>();
        private WindowController _focusedWindow;

        private bool _buildingPanelOpeningAllowed = true;

        /// <summary>
        /// Holds one set per grid cell, containing the cascade levels currently taken in that cell.
        /// </summary>
        private ICollection<int>[] _gridSlots;

        [Serializable]
        public class PanelReferences
        {
            public GameObject economy;
            public GameObject tradeRoutes;
            public GameObject recipeBook;
            public GameObject help;
            public GameObject techTree;
        }

        [Serializable]
        public class GridPositioningConfig
        {
            public int columnCount;
            public int rowCount;

            public Vector2 gridCellSize;
            public Vector2 gridCellSpacing;
            public Vector2 cascadeOffset;
        }

        public PanelReferences panels;

        public GridPositioningConfig grid;

        public AudioClip windowOpenedClip;
        public AudioClip windowClosedClip;

        public ThemedAudioEvent windowOpenedEvent;
        public ThemedAudioEvent windowCLosedEvent;

        [Header("Runtime Debug")]
        public Canvas canvas;

        public bool buildingPanelOpeningAllowed { get { return _buildingPanelOpeningAllowed; } }

        private void Awake()
        {
            canvas = GetComponent<Canvas>();

            InitializeGrid();
        }

        private void InitializeGrid()
        {
            // Sized once in Awake from columnCount × rowCount, so later config changes do not
            // resize it.
            _gridSlots = new ICollection<int>[grid.columnCount * grid.rowCount];
            for (int i = 0; i < _gridSlots.Length; i++)
            {
                _gridSlots[i] = new HashSet<int>();
            }
        }

        private void Start()
        {
            // On Escape, unpinned windows are closed. The bool result reports whether any window
            // was closed.
            EscapeControl.instance.RegisterHandler(CloseUnpinnedWindows, 300);

            EventDispatcher.instance.AddReceiver<HideAllWindowsExceptThisEvent>(this, OnHideAllWindowsExceptThis);
            EventDispatcher.instance.AddReceiver<ShowAllHiddenWindowsEvent>(this, OnShowAllHiddenWindows);

            EventDispatcher.instance.AddReceiver<AllowBuildingPanelOpeningEvent>(this, AllowBuildingPanelOpening);
            EventDispatcher.instance.AddReceiver<RestrictBuildingPanelOpeningEvent>(this, RestrictBuildingPanelOpening);
        }

        private void AllowBuildingPanelOpening(AllowBuildingPanelOpeningEvent eventStruct)
        {
            _buildingPanelOpeningAllowed = true;
        }

        private void RestrictBuildingPanelOpening(RestrictBuildingPanelOpeningEvent eventStruct)
        {
            _buildingPanelOpeningAllowed = false;
        }

        private void OnShowAllHiddenWindows(ShowAllHiddenWindowsEvent showWindowsEvent)
        {

            // Shows every registered window, including ones hidden for other reasons.
            for (int i = 0; i < _windows.Count; i++)
            {
                var window = _windows[i];
                window.Show();
            }
        }

        private void OnHideAllWindowsExceptThis(HideAllWindowsExceptThisEvent hideWindowsEvent)
        {
            var windowToKep = hideWindowsEvent.windowController;

            // Walks from the last window to the first and hides all except the window carried by
            // the event.
            for (int i = _windows.Count - 1; i >= 0; i--)
            {
                var window = _windows[i];
                if (window != windowToKep)
                {
                    window.Hide();
                }
            }
        }

        /// <summary>
        /// The previous window gets FocusLost even when it is the same window being refocused. The
        /// window must be non-null. SetAsLastSibling draws it above its siblings.
        /// </summary>
        public void SetFocus(WindowController window)
        {
            if (_focusedWindow != null)
            {
                _focusedWindow.FocusLost();
            }

            _focusedWindow = window;

            _focusedWindow.rectTransform.SetAsLastSibling();
        }

        /// <summary>
        /// Returns the first component of type t on an unpinned window, in registration order.
        /// Returns null if there is none.
        /// </summary>
        public Component GetUnpinnedWindowWithComponent(Type t)
        {
            foreach (WindowController window in _windows)
            {
                if (window.isPinned) continue;

                var comp = window.GetComponent(t);
                if (comp != null)
                {
                    return comp;
                }
            }

            return null;
        }

        public T GetUnpinnedWindowWithComponent<T>() where T : MonoBehaviour
        {
            foreach (WindowController window in _windows)
            {
                if (window.isPinned) continue;

                var comp = window.GetComponent<T>();
                if (comp != null)
                {
                    return comp;
                }
            }

            return null;
        }

        #region Add/Remove Window
        /// <summary>
        /// Duplicates are ignored, so each window appears once.
        /// </summary>
        public void Add(WindowController window)
        {
            if (!_windows.Contains(window))
            {
                _windows.Add(window);
            }
        }

        public void Remove(WindowController window)
        {
            if (_windows.Contains(window))
            {
                _windows.Remove(window);
            }
        }
        #endregion

        /// <summary>
        /// Example: with 3 columns and 2 rows, slot 4 gives column 1, row 1. With cell (300,200),
        /// spacing (10,10), cascade offset (20,20), cascade 1 and uiScale 1, x = 300+10+20 = 330
        /// and y = 230. The returned (330,-230,0) has y negated so rows go downward.
        /// </summary>
        public Vector3 GetGridPositionOffset(out int gridSlot, out int cascade)
        {
            GetGridSlotAndCascade(out gridSlot, out cascade);

            int column = gridSlot % grid.columnCount;
            int row = (gridSlot / grid.columnCount) % grid.rowCount;

            float offsetX = ((column * grid.gridCellSize.x) * GameOptions.uiScale);
            float offsetY = ((row * grid.gridCellSize.y) * GameOptions.uiScale);

            offsetX += column * grid.gridCellSpacing.x * GameOptions.uiScale;
            offsetY += row * grid.gridCellSpacing.y * GameOptions.uiScale;

            offsetX += cascade * grid.cascadeOffset.x * GameOptions.uiScale;
            offsetY += cascade * grid.cascadeOffset.y * GameOptions.uiScale;

            return new Vector3(offsetX, -1 * offsetY, 0f);
        }

        /// <summary>
        /// First-fit search. Every cell is tried at cascade 0 first; only when every cell holds 0
        /// does it move to cascade 1, and so on. For example, with 2 cells both holding 0, the next
        /// request gets slot 0 at cascade 1.
        /// </summary>
        private void GetGridSlotAndCascade(out int gridSlot, out int cascade)
        {
            cascade = 0;

            while (true)
            {
                for (gridSlot = 0; gridSlot < _gridSlots.Length; gridSlot++)
                {
                    var gridSlotValue = _gridSlots[gridSlot];
                    if (!gridSlotValue.Contains(cascade))
                    {
                        gridSlotValue.Add(cascade);
                        return;
                    }
                }

                cascade++;
            }
        }

        /// <summary>
        /// Takes the pair returned by GetGridPositionOffset. Freeing it lets the next request reuse
        /// that slot and cascade.
        /// </summary>
        public void ReturnGridSlot(int gridIndex, int cascade)
        {
            _gridSlots[gridIndex].Remove(cascade);
        }

        public bool CloseUnpinnedWindows()
        {
            // Windows are gathered before any is closed, so the foreach over _windows finishes
            // before CloseWindow runs.
            List<WindowController> toClose = new List<WindowController>();

            foreach (WindowController window in _windows)
            {
                if (!window.isPinned && window.isClosable && window.isActiveAndEnabled)
                {
                    toClose.Add(window);
                }
            }

            // Returns false when no window qualified, and true after closing at least one.
            if (toClose.Count == 0) return false;

            foreach (var window in toClose)
            {
                window.CloseWindow();
            }

            return true;
        }

        public void CloseAllWindows()
        {
            // Unlike CloseUnpinnedWindows, this also closes pinned windows. Only closability and
            // active state matter.
            for (int idx = _windows.Count - 1; idx >= 0; idx--)
            {
                var window = _windows[idx];
                if (window.isClosable && window.isActiveAndEnabled)
                {
                    window.CloseWindow();
                }
            }
        }

        public void OnWindowOpened(WindowController window)
        {
            var openedEventToCheck = window.openedEvent;

            // A window without its own sound event uses the manager default. The sound plays only
            // if the resulting event has a value. UIOpenedEvent is sent either way.
            if (openedEventToCheck.value == null)
            {
                openedEventToCheck = windowOpenedEvent;
            }
            if (openedEventToCheck.value)
            {
                SoundManager.instance.PlayOneShot(openedEventToCheck, null, GameOptions.soundUiVolume);
            }

            EventDispatcher.instance.DispatchEvent(new UIOpenedEvent(window));
        }

        public void OnWindowClosed(WindowController window)
        {
            // Without an AudioManager instance, the close sound is skipped.
            if (!AudioManager.instance) return;

            var closedEventToCheck = window.closedEvent;

            if (closedEventToCheck.value == null)
            {
                closedEventToCheck = windowCLosedEvent;
            }
            if (closedEventToCheck.value)
            {
                SoundManager.instance.PlayOneShot(closedEventToCheck, null, GameOptions.soundUiVolume);
            }
        }

        /// <summary>
        /// A panel type with no case, or with an unassigned reference, leaves panel null, so
        /// nothing opens and no event is sent.
        /// </summary>
        public void OpenStaticPanel(StaticPanelType panelType)
        {
            GameObject panel = null;
            switch(panelType)
            {
                case StaticPanelType.Economy:
                    panel = panels.economy;
                    break;
                case StaticPanelType.Help:
                    panel = panels.help;
                    break;
                case StaticPanelType.RecipeBook:
                    panel = panels.recipeBook;
                    break;
                case StaticPanelType.TechTree:
                    panel = panels.techTree;
                    break;
                case StaticPanelType.TradeRoutes:
                    panel = panels.tradeRoutes;
                    break;
            }

            if(panel)
            {
                panel.SetActive(true);
                EventDispatcher.instance.DispatchEvent(new StaticPanelOpenedEvent(panelType));
            }
        }
    }
}
