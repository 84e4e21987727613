/*
 * Creatable asset type for an indexable new-game option holding bool values.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/bool")]
	public class WorldOptionBool : NewGameOptionIndexable<bool>
	{
	}
}
