/*
 * Colors an exit button from a UI skin and, when triggered, returns to the main menu and opens its
 * mod manager view.
 */
using TMPro;

using RuntimeInspectorNamespace;

using SVGImporter;

using UnityEngine;

namespace ProjectAutomata
{
    public class ExitModdingWindow : MonoBehaviour
    {
        [SerializeField] private string  _mainMenuSceneName = null;
        [SerializeField] private SVGImage     _buttonImage      = null;
        [SerializeField] private TextMeshProUGUI _buttonText       = null;
        [SerializeField] private UISkin       _uiSkin           = null;

        void Start()
        {
            // The skin and both button references must be assigned in the inspector, otherwise
            // Start throws.
            _buttonImage.color = _uiSkin.ButtonBackgroundColor;
            _buttonText.color   = _uiSkin.ButtonTextColor;
        }

        public void LoadMainMenu()
        {
            // The callback receives the main menu once the return completes, which lets it
            // navigate straight to the mod manager.
            MainMenu.instance.ReturnToMainMenuImmediately(
                (mainMenu) => { mainMenu.NavigateTo(MainMenu.ViewId.MOD_MANAGER); });
            
        }
    }
}
