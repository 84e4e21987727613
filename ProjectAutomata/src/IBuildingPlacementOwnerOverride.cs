/*
 * Lets a hook replace the owner of a prefab being placed at x, y with a given rotation.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public interface IBuildingPlacementOwnerOverride
	{
		IActor OverrideOwner(Building prefab, int x, int y, Direction rotation, GameObject context, IActor currentOwner);
	}
}
