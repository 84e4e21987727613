/*
 * Heightmap option asset paired with HeightmapSelectionViewModel and a multi-line scenario text.
 * Its default value is a fresh HeightmapOptionData with a null map and water level 0.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/World/Heightmap")]
	public class WorldOptionHeightmap : NewGameOptionExpandable<HeightmapOptionData, HeightmapSelectionViewModel>
	{
		[TextArea]
		public string scenarioDetailsDescription;

		public override HeightmapOptionData GetDefaultValue()
		{
			return new HeightmapOptionData();
		}
	}
}
