/*
 * Asks for a review of one game module once its recorded playtime reaches a threshold. Per-module
 * PlayerPrefs keys hold a permanent opt-out and a raised threshold. DisablePopup and RemindMeLater
 * are the two answers, and each saves its choice and hides the popup.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class MainMenuReviewPopup : MainMenuPopupController
	{
		const string			IS_POPUP_DISABLED_KEY_PREFIX = "ReviewPopupDisabled";
		const string			REQUIRED_PLAY_HOURS_KEY_PREFIX = "ReviewRequiredPlayHours";

		[Header("Review Popup Config")]
		public GameModule		module;
		public float			initialRequiredPlayHours = 5f;
		public float			remindMeLaterAddedPlayHours = 10f;


		public bool				isPopupDisabled
		{
			get { return PlayerPrefs.GetInt( GetIsPopupDisabledKey(), 0 ) > 0; }
			private set { PlayerPrefs.SetInt( GetIsPopupDisabledKey(), value ? 1 : 0 ); }
		}

		public float			requiredPlayHours
		{
			// Falls back to initialRequiredPlayHours until RemindMeLater saves a value. With the
			// defaults, the threshold is 5 hours at first, 15 after one reminder and 25 after two.
			get { return PlayerPrefs.GetFloat( GetRequiredPlayHoursKey(), initialRequiredPlayHours ); }
			private set { PlayerPrefs.SetFloat( GetRequiredPlayHoursKey(), value ); }
		}

		public bool				askedToRemindLater
		{
			// True only once a threshold has been saved, which in this code only RemindMeLater
			// does.
			get { return PlayerPrefs.HasKey( GetRequiredPlayHoursKey() ); }
		}



		public void				DisablePopup()
		{
			this.isPopupDisabled = true;
			this.ClosePopup();
		}

		public void				RemindMeLater()
		{
			this.requiredPlayHours += this.remindMeLaterAddedPlayHours;
			this.ClosePopup();
		}

		string					GetIsPopupDisabledKey()
		{
			// Both keys include module.id, so each module keeps its own answers, and module must
			// be assigned before any of these properties are read.
			return( MainMenuReviewPopup.IS_POPUP_DISABLED_KEY_PREFIX + "_" + this.module.id );
		}

		string					GetRequiredPlayHoursKey()
		{
			return( MainMenuReviewPopup.REQUIRED_PLAY_HOURS_KEY_PREFIX + "_" + this.module.id );
		}

		protected override bool	ShouldDisplayPopup()
		{
			if( base.ShouldDisplayPopup() && !this.isPopupDisabled )
			{
				return( PlaytimeRecorder.GetTotalPlayTime( this.module ).TotalHours >= this.requiredPlayHours );
			}

			return( false );
		}

		protected override void OnPopupDisplayed()
		{
			
		}
	}
}
