/*
 * Creatable asset type for an indexable new-game option holding GameObject values.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/GameObject")]
	public class WorldOptionGameObject : NewGameOptionIndexable<GameObject>
	{
	}
}
