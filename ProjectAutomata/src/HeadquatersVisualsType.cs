/*
 * Headquarters visual styles, marked obsolete by its attribute in favour of
 * HeadquatersVisualsConfig.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	[Obsolete("Use HeadquatersVisualsConfig")]
	public enum HeadquatersVisualsType
	{
		DEFAULT,
		RURAL,
		LIGHT_INDUSTRY,
		HEAVY_INDUSTRY
	}
}
