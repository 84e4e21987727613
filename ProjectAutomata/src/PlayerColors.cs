/*
 * Asset holding a serialized array of colours for players.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/PlayerColors")]
	public class PlayerColors : ScriptableObject
	{
		public Color[] colors;
	}
}
