using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Exposes the store build type so UI bindings can show store-specific elements.
	/// </summary>
	public class MainMenuBuildInfo : MonoBehaviour
	{
		/**
		 *	Returns wether the current game was downloaded from store.steampowered.com
		 */
		public bool					steamBuild
		{
			get { return GameVersion.Get().buildType == GameVersion.BuildType.STEAM; }
		}

		/**
		 *	Returns wether the current game was downloaded from www.gog.com
		 */
		public bool gogBuild
		{
			get { return GameVersion.Get().buildType == GameVersion.BuildType.GOG; }
		}
	}
}
