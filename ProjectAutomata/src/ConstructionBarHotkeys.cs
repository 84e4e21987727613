/*
 * Reads input each frame for the construction bar. Awake loads every command asset once, sorted by
 * uiOrder. Update first checks that no input lock, main menu, tutorial or text entry blocks input.
 * It then toggles the build menu with a configured mouse button and runs at most the first command
 * whose hotkey was pressed. A click toggles only when the pointer did not move while the button
 * was held, so drags neither open nor close the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    public class ConstructionBarHotkeys : MonoBehaviour
    {
        public ConstructionBarViewModel constructionBar;
        public ConstructionBarBuiltInBehaviours constructionBarBehaviours;

        [FormerlySerializedAs("closeWithMouseButton")]
        public int toggleWithMouseButton = 1;

        private readonly List<ConstructionBarCommand> _commands = new List<ConstructionBarCommand>();
        private bool _draggedLastFrame;
        private int _editModeActiveFrameNumber;

        private void Awake()
        {
            GameData.instance.GetAssets(_commands);
            _commands.Sort((x, y) => x.uiOrder.CompareTo(y.uiOrder));
        }

        private void Update()
        {
            // Edit mode opens a 10-frame grace window in which a mouse release can't reopen the
            // last menu. Example: edit mode active on frame 500 blocks reopening until frame 511.
            if (EditMode.IsAnyEditModeCurrentlyActive())
                _editModeActiveFrameNumber = Time.frameCount + 10;

            if (!CanHandleHotkeys()) return;

            HandleMenuToggle();

            foreach (ConstructionBarCommand command in _commands)
            {
                if (command.hotkeyButton && InputManager.GetButtonDown(command.hotkeyButton))
                {
                    command.Execute(true);
                    // Only the first matching command in uiOrder runs per frame.
                    break;
                }
            }
        }

        private void HandleMenuToggle()
        {
            // A negative button index turns menu toggling off.
            if (toggleWithMouseButton < 0 || Utils.IsPointerOverUI()) return;

            if (Input.GetMouseButtonDown(toggleWithMouseButton))
            {
                _draggedLastFrame = false;
            }
            else if (Input.GetMouseButtonUp(toggleWithMouseButton))
            {
                // A release after a drag is ignored; otherwise an open menu closes, or a closed
                // one reopens the last opened menu command.
                if (!_draggedLastFrame)
                {
                    if (constructionBar.menu.isOpen)
                        constructionBar.menu.Close();
                    else if (Time.frameCount > _editModeActiveFrameNumber)
                        constructionBarBehaviours.ExecuteLastOpenMenuCommand();
                }

                _draggedLastFrame = false;
            }

            // Checked after the down and up handling, so movement while held marks a drag before
            // the release frame arrives.
            if (Input.GetMouseButton(toggleWithMouseButton) && InputManager.pointerMoved)
                _draggedLastFrame = true;
        }

        private bool CanHandleHotkeys()
        {
            return !InputManager.instance.isInputLocked &&
                   (!CachedManagerBehaviour<MainMenu>.instance || !CachedManagerBehaviour<MainMenu>.instance.isActive) &&
                   !ManagerBehaviour<TutorialManager>.instance.isTutorialActive &&
                   !Utils.IsInputtingTextToUI();
        }
    }
}
