/*
 * Shows a product's graphic as a visible icon. ShowPanel opens the building's context panel and
 * selects the contracts module in it, and it opens nothing when the building lacks an
 * OpenContextBasedUIOnClick.
 */
using System;

namespace ProjectAutomata
{
	[Serializable]
	public class SettlementActionIcon : OverlayIcon
	{
		[GameDataObjectProperty(typeof(BuildingPanelModule), null)]
		public BuildingPanelModule contractsModule;

		public Building contextBuilding;

		public void ShowIcon(ProductDefinition product)
		{
			_icon.vectorGraphics = product.svgIcon;
			isVisible = true;
		}

		public void ShowPanel()
		{
			OpenContextBasedUIOnClick component = contextBuilding.GetComponent<OpenContextBasedUIOnClick>();
			if (!component)
			{
				return;
			}
			component.Open();
			BuildingPanelViewModel panelViewModel = component.alreadyExistingUI.GetComponent<BuildingPanelViewModel>();
			panelViewModel.SelectModule(contractsModule);
		}
	}
}
