/*
 * Panel script that supplies the end screen's values by reading the managers: total assets,
 * elapsed years and months, the difficulty modifier and the final score. It also holds the button
 * handlers for sharing, keeping on playing or leaving.
 */
using ProjectAutomata;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
	public class EndGameUI: MonoBehaviour
	{
		public EndGameCondition condition { get; set; }

		public string totalAssets => ManagerBehaviour<EndGameManager>.instance.GetFinalScoreTotalAssets().ToString("N0");
		public int years => ManagerBehaviour<TimeManager>.instance.year - 1;
		public int months => ManagerBehaviour<TimeManager>.instance.month - 1;
		/// <summary>
		/// The modifier is scaled to a percentage with a sign. For example, 0.25 gives "+25", -0.1
		/// gives "-10", 0.125 gives "+12.5" and 0 gives "+0".
		/// </summary>
		public string scoreModifier => (100f * ManagerBehaviour<GameParametersManager>.instance.difficulty.scoreModifier).ToString("+0.#;-0.#;+0");
		public int score => ManagerBehaviour<EndGameManager>.instance.GetFinalScore();
		public string scoreString => score.ToString("N0");
		public string title => condition.GetTitle();
		public string description => condition.GetDescription();

		public bool cheated => ManagerBehaviour<EndGameManager>.instance.usedCheats;
		public bool isSuccess => condition.type == EndgameType.SUCCESS;
		public bool isFailure => condition.type == EndgameType.FAILURE;

		[SerializeField] private string _cheatMessage;
		[SerializeField] private string _twitterUrlFormat;
		[SerializeField] private string _discordUrl;

		public void OpenTwitter()
		{
			string openUrl;
			try
			{
				// If formatting throws, for example on a malformed format, the raw format string
				// is used instead. A null or empty result opens nothing.
				openUrl = string.Format(_twitterUrlFormat, score);
			}
			catch
			{
				openUrl = _twitterUrlFormat;
			}

			if (string.IsNullOrEmpty(openUrl))
			{
				return;
			}

			Application.OpenURL(openUrl);
		}

		public void OpenDiscord()
		{
			if (string.IsNullOrEmpty(_discordUrl))
			{
				return;
			}

			Application.OpenURL(_discordUrl);
		}

		public void KeepPlaying()
		{
			ManagerBehaviour<FullscreenPanelManager>.instance.ClosePanel();
		}

		public void ReturnToMainMenu()
		{
			ManagerBehaviour<FullscreenPanelManager>.instance.ClosePanel();
			// Closes the panel before leaving for the main menu.
			CachedManagerBehaviour<MainMenu>.instance.ReturnToMainMenuImmediately(null);
		}
	}
}
