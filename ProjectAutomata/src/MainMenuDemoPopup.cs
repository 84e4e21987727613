/*
 * Shows a main-menu popup in demo builds, at most once per run and only after the player has
 * played during that run.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class MainMenuDemoPopup : MainMenuPopupController
	{
		static bool	displayedOnceDuringCurrentSession { get; set; }

		protected override bool		ShouldDisplayPopup()
		{
			return
				(
					base.ShouldDisplayPopup()
					&& GameVersion.Get().demo
					&& MainMenuPopupController.playedOnceDuringCurrentSession
					&& !displayedOnceDuringCurrentSession
				);
		}

		protected override void		OnPopupDisplayed()
		{
			displayedOnceDuringCurrentSession = true;
		}
	}
}
