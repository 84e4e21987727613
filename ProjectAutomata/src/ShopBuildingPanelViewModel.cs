/*
 * A building panel module typed to Shop, adding nothing to its base.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class ShopBuildingPanelViewModel : BuildingPanelModuleViewModel<Shop>
	{
	}
}
