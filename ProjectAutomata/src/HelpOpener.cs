/*
 * UI button hook that shows its help entry through Show, bypassing dismissals. It deactivates its
 * GameObject when the difficulty hides help buttons.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class HelpOpener : MonoBehaviour
	{
		[GameDataObjectProperty(typeof(HelpInfo))]
		public HelpInfo help;

		private void Awake()
		{
			if (!ManagerBehaviour<GameParametersManager>.instance.difficulty.showHelpButtons)
			{
				this.gameObject.SetActive(false);
			}
		}

		public void OpenHelp()
		{
			if (help)
			{
				ManagerBehaviour<HelpManager>.instance.Show(help);
			}
		}
	}
}
