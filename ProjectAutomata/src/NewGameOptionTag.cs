/*
 * Tag asset type for labelling options, registered for savegame data as newGameOptionTag.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
    [SavegameGameDataObject(gameDataType = "newGameOptionTag")]
	[CreateAssetMenu( menuName = "Rise of Industry/UI/New Game Options/Tag" )]
	public class NewGameOptionTag : Tag<NewGameOptionTag> 
	{
	}
}
