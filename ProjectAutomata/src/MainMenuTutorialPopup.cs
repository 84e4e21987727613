/*
 * Shows a tutorial popup on the main menu when the game's minor version differs from the one last
 * stored, or in any demo build. It never shows once the player has played during the current run.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class MainMenuTutorialPopup : MainMenuPopupController
	{
		const string		DISPLAYED_IN_VERSION_KEY = "MainMenuTutorialPopup.DISPLAYED_IN_VERSION_KEY";

		int					displayedInVersion
		{
			// Returns -1 when nothing is stored, so it differs from any minor version of zero or
			// more.
			get { return PlayerPrefs.GetInt( MainMenuTutorialPopup.DISPLAYED_IN_VERSION_KEY, -1 ); }
			set { PlayerPrefs.SetInt( MainMenuTutorialPopup.DISPLAYED_IN_VERSION_KEY, value ); }
		}

		int					version
		{
			get
			{
				return( GameVersion.Get().minor );
			}
		}



		protected override bool		ShouldDisplayPopup()
		{
			if( base.ShouldDisplayPopup()  && ( this.displayedInVersion != this.version || GameVersion.Get().demo ) && !MainMenuPopupController.playedOnceDuringCurrentSession )
			{
				return( true );
			}

			return( false );
		}

		protected override void		OnPopupDisplayed()
		{
			// Recording the version keeps the popup hidden until the minor version changes, except
			// in demo builds.
			this.displayedInVersion = this.version;
		}
	}
}
