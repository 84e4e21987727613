/*
 * Shows the welcome popup only until HideWelcome has been called once. The flag is kept in
 * PlayerPrefs, so it lasts across sessions.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class MainMenuPopup : MainMenuPopupController
	{
		private const string WAS_SHOWN_KEY = "MAINMENU_WELCOME_SHOWN";

		public bool wasShown
		{
			// A missing key reads as 0, so the popup shows on first run.
			get => PlayerPrefs.GetInt(WAS_SHOWN_KEY, 0) != 0;
			private set => PlayerPrefs.SetInt(WAS_SHOWN_KEY, value ? 1 : 0);
		}

		public void HideWelcome()
		{
			wasShown = true;
		}

		protected override bool ShouldDisplayPopup()
		{
			return !wasShown;
		}

		protected override void OnPopupDisplayed()
		{

		}
	}
}
