/*
 * Creatable asset type for an indexable new-game option holding float values.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/float")]
	public class WorldOptionFloat : NewGameOptionIndexable<float>
	{
	}
}
