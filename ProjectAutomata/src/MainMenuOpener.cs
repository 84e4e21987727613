/*
 * Opens the main menu through its shared instance, for use as a UI event target.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class MainMenuOpener : MonoBehaviour
    {
        public void OpenMainMenu()
        {
            MainMenu.instance.Show();
        }
    }
}
