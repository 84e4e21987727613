/*
 * While the main menu is shown, left Control plus D resets the game options to their defaults
 * through the options UI.
 */
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using JetBrains.Annotations;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
	public class MainMenuHoykeys : MonoBehaviour
	{
		public GameOptionsUI gameOptionsUi;

		private void Update() {
			if (CanHandleHotkeys()) {
				HandleHoykeys();
			}
		}

		/// <summary>
		/// Checking the instance first avoids reading isShown when no main menu exists.
		/// </summary>
		private bool CanHandleHotkeys() => MainMenu.instance && MainMenu.instance.isShown;

		private void HandleHoykeys() {
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.D)) {
				ResetGraphicsSettings();
			}
		}

		private void ResetGraphicsSettings() {
			gameOptionsUi?.SetDefault();
		}
	}
}
