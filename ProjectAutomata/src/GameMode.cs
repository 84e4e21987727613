/*
 * Empty DataCategory asset type for game modes, tagged for savegame data as gameModes.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[UnityEngine.CreateAssetMenu( menuName = "Rise of Industry/UI/New Game Options/Game Mode"), System.Serializable, SavegameGameDataObject( gameDataType = "gameModes" )]
	public class GameMode : DataCategory
	{
	}
}
