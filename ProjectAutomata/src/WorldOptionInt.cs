/*
 * Creatable asset type for an indexable new-game option holding int values.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/int")]
	public class WorldOptionInt : NewGameOptionIndexable<int>
	{
	}
}
