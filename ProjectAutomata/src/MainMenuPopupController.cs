/*
 * Base for main-menu popups. Start calls InitializePopup, which either opens the popup and calls
 * OnPopupDisplayed, or hides it, depending on ShouldDisplayPopup. The base check only requires the
 * component to be enabled.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class MainMenuPopupController : MonoBehaviour
	{
		const string		REMEMBER_PLAYED_ONCE_KEY = "PlayedOnce";

		public GameObject	popup;

		[Header("Debug")]
		public bool			forcePopup = false;




		/// <summary>
		/// Static, so it is shared by every popup subclass and lasts for the whole run.
		/// </summary>
		protected static bool	playedOnceDuringCurrentSession { get; set; }

		public static void RememberPlayedOnce()
		{
			MainMenuPopupController.playedOnceDuringCurrentSession = true;
		}



		public void					OpenPopup()
		{
			popup.SetActive( true );
		}

		public void					ClosePopup()
		{
			popup.SetActive( false );
		}

		protected virtual void		InitializePopup()
		{
			if( ShouldDisplayPopup() )
			{
				OpenPopup();
				OnPopupDisplayed();
			}
			else
			{
				ClosePopup();
			}
		}

		protected virtual bool		ShouldDisplayPopup()
		{
			return( this.enabled );
		}

		protected abstract void		OnPopupDisplayed();

		void						Start()
		{
			InitializePopup();
		}
	}
}
