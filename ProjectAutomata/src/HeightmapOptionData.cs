/*
 * Serializable option value holding the chosen heightmap name and an integer water level.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public class HeightmapOptionData
	{
		public string heightmap;

		public int waterLevel;
	}
}
