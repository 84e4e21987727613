/*
 * Drives the UI scale option from a slider and shows the current screen size; once applied, a
 * PlayerPrefs flag keeps the panel hidden in later sessions.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class UIScaleViewModel : MonoBehaviour
	{
		public FloatSlider scaleSlider;

		public float uiScale => GameOptions.uiScale;
		public string screenSize => $"{Screen.width}x{Screen.height}";

		private bool hide
		{
			// Stored as 1 or 0; a missing key reads as shown.
			get { return PlayerPrefs.GetInt( "GameOptions_UIScaleView", 0 ) == 1; }
			set { PlayerPrefs.SetInt( "GameOptions_UIScaleView", value ? 1 : 0 ); }
		}

		public void SetSize(double amount)
		{
			GameOptions.uiScale = ( float ) amount;
		}

		public void Awake()
		{
			scaleSlider.value = uiScale;

			if ( hide )
			{
				gameObject.SetActive(false);
			}
		}

		public void Apply()
		{
			hide = true;
			gameObject.SetActive(false);
		}
	}
}
