/*
 * Supplies the sprite icon used for a building's construction bar entry.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface IBuildingConstructionBarIconImageProvider
	{
		Sprite GetIcon();
	}
}
