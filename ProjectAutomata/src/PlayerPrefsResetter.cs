/*
 * When the build reset runs, sets the theme if one is assigned and deletes each PlayerPrefs key
 * listed in prefsToDelete.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	//. Resets the players preferences
	public class PlayerPrefsResetter : BuildResetter
	{
		[GameDataObjectProperty(typeof(Theme), null)]
		public Theme theme;

		public List<string> prefsToDelete;

		/// <summary>
		/// Built from the runtime type name, so each subclass gets its own key.
		/// </summary>
		protected override string ResetKey => GetType().Name + ".RESET_KEY";

		protected override void ResetBuild()
		{
			if (theme != null)
			{
				GameOptions.rawTheme = theme;
			}
			foreach (string item in prefsToDelete)
			{
				PlayerPrefs.DeleteKey(item);
			}
		}
	}
}
