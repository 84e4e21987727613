/*
 * Opens a popup the first time one particular game module finishes loading, and remembers this in
 * PlayerPrefs across sessions. Start never opens it because its display check always returns
 * false, so only the module-loaded event can show it.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class MainMenu2130Popup : MainMenuPopupController
	{
		const string				DLC2130_LOADED_ONCE = "DLC2130_LOADED_ONCE";

        /// <summary>
        /// Stored as an int in PlayerPrefs. Zero, or no key at all, reads as false, and any nonzero
        /// value reads as true.
        /// </summary>
        private bool				dlc2130LoadedOnce
        {
	        get { return PlayerPrefs.GetInt(DLC2130_LOADED_ONCE, 0) != 0; }
	        set { PlayerPrefs.SetInt(DLC2130_LOADED_ONCE, value ? 1 : 0); }
        }

		public GameModule			dlc2130Module;

		/////////////////////////////////////////////////////////////////////////////

		// From MainMenuPopupController

		protected override void InitializePopup()
		{
			base.InitializePopup();

			ManagerBehaviour<EventDispatcher>.instance.AddReceiver<GameModuleLoadedEvent>(this, 
																						  ( GameModuleLoadedEvent e ) => {
																							  // The flag is set right after opening, so later
																							  // loads of the same module, even in later sessions,
																							  // do nothing.
																							  if( !this.dlc2130LoadedOnce && e.module == this.dlc2130Module ) {
																								  this.OpenPopup();
																									this.dlc2130LoadedOnce = true;
																							  }
																						  } );
		}

		protected override bool		ShouldDisplayPopup()
		{
			return( false );
		}

		protected override void		OnPopupDisplayed()
		{
			
		}
	}
}
