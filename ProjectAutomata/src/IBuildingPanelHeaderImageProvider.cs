/*
 * Supplies the header sprite shown on a building's panel.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface IBuildingPanelHeaderImageProvider
	{
		Sprite GetHeaderImage();
	}
}
