/*
 * Turns hotkeys into terraforming actions: one button starts placement of a configured resource
 * node, two others start the flatten or raise/lower terraforming modes. While enabled, the
 * component registers as the InputManager block handler for those three buttons, and InputManager
 * asks ShouldBlock about them. Each Update first checks for locked input, an active main menu, a
 * running tutorial or text entry, then handles the buttons. Every action opens the terraforming
 * menu through its command first unless it is already active.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildModeHotkeys : MonoBehaviour, IInputButtonBlockHandler
    {
        [GameDataObjectProperty(typeof(ConstructionBarCommand))]
        public ConstructionBarCommand openTerraformingMenuCommand;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton flattenHotkeyButton;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton raiseLowerHotkeyButton;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton buildResourceeHotkeyButton;

        [GameDataObjectProperty(typeof(ResourceNodeConstructable))]
        public ResourceNodeConstructable resourceToBuild;

        void OnEnable()
        {
            InputManager.instance.SetBlockHandler(this, flattenHotkeyButton, raiseLowerHotkeyButton, buildResourceeHotkeyButton);
        }

        void OnDisable()
        {
            InputManager.instance.RemoveBlockHandler(this, flattenHotkeyButton, raiseLowerHotkeyButton, buildResourceeHotkeyButton);
        }

        public void Update()
        {
            if (!CanHandleHotkeys())
            {
                return;
            }

            HandleTerraformingHotkeys();
        }

        /// <summary>
        /// Nothing happens while the terraforming command is disabled.
        /// </summary>
        private void HandleTerraformingHotkeys()
        {
            if (!openTerraformingMenuCommand.IsEnabled())
            {
                return;
            }

            // The resource hotkey is checked first and returns, so it works even where
            // terraforming itself is not allowed.
            if (buildResourceeHotkeyButton && resourceToBuild && InputManager.GetButtonDown(buildResourceeHotkeyButton))
            {
                OpenTerraformingMenu();
                BuildResourceNodeBuildMode.instance.PrepareMode(resourceToBuild);
                BuildResourceNodeBuildMode.instance.StartMode();
                return;
            }

            // Flatten and raise/lower need either scenario editing or a difficulty that permits
            // terraforming.
            if (!ManagerBehaviour<ScenarioManager>.instance.isEditing && !ManagerBehaviour<GameParametersManager>.instance.difficulty.terraforming)
            {
                return;
            }

            // Only one mode starts per frame; flatten wins if both buttons go down together.
            if (flattenHotkeyButton && InputManager.GetButtonDown(flattenHotkeyButton))
            {
                OpenTerraformingMenu();
                TerraformingEditMode.instance.mode = TerraformingMode.FLATTEN;
                TerraformingEditMode.instance.StartMode();
            }
            else if (raiseLowerHotkeyButton && InputManager.GetButtonDown(raiseLowerHotkeyButton))
            {
                OpenTerraformingMenu();
                TerraformingEditMode.instance.mode = TerraformingMode.OFFSET;
                TerraformingEditMode.instance.StartMode();
            }
        }

        bool CanHandleHotkeys()
        {
            return !InputManager.instance.isInputLocked && (!CachedManagerBehaviour<MainMenu>.instance || !CachedManagerBehaviour<MainMenu>.instance.isActive)
                && !ManagerBehaviour<TutorialManager>.instance.isTutorialActive && !Utils.IsInputtingTextToUI();
        }

        void OpenTerraformingMenu()
        {
            if (openTerraformingMenuCommand.IsActive())
            {
                return;
            }

            openTerraformingMenuCommand.Execute(true);
        }

        /// <summary>
        /// Blocks a button under the same conditions that let the hotkeys run, except that the
        /// resource button is blocked only when a resource is configured.
        /// </summary>
        public bool ShouldBlock(InputButton button)
        {
            return openTerraformingMenuCommand.IsEnabled() && CanHandleHotkeys() && (buildResourceeHotkeyButton != button || resourceToBuild);
        }
    }
}
