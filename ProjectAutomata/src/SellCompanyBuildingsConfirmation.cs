/*
 * A request event carries a list of buildings to sell. The confirmation popup holds that list
 * while shown and, on Yes, demolishes every building for the active player. When the popup is
 * hidden, the list goes back to ListPool, so the popup owns the list from the moment Activate
 * receives it.
 */
namespace ProjectAutomata
{
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	
	public struct OpenSellCompanyBuildingsRequestEvent
	{
		public readonly List<Building> buildingsToSell;

		public OpenSellCompanyBuildingsRequestEvent(List<Building> buildingsToSell)
		{
			this.buildingsToSell = buildingsToSell;
		}
	}
	
	public class SellCompanyBuildingsConfirmation : MonoBehaviour
	{
		public Button yesButton;

		private List<Building> _buildingsToSell;

		public void Activate(List<Building> buildingsToSell)
		{
			if (buildingsToSell != null)
			{
				Debug.Log("Proposing to sell " + buildingsToSell.Count + " buildings");
			}
			else
			{
				Debug.Log("Proposing to sell NULL buildings");
			}
			this._buildingsToSell = buildingsToSell;
			base.gameObject.SetActive(true);
		}

		private void OnDisable()
		{
			if (this._buildingsToSell != null)
			{
				// The list is nulled after return so a second disable cannot return it twice.
				ListPool<Building>.Return(this._buildingsToSell);
				this._buildingsToSell = null;
			}
		}

		private void Awake()
		{
			this.yesButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnYesClicked));
		}

		private void OnYesClicked()
		{
			if (this._buildingsToSell != null)
			{
				List<IDemolishable> list = ListPool<IDemolishable>.Get();
				// Copied into a pooled IDemolishable list, the type Demolish.All takes; the copy
				// goes back to the pool right after.
				list.AddRange(this._buildingsToSell);
				Demolish.All(list, Player.activeActor);
				ListPool<IDemolishable>.Return(list);
			}
			// Hiding triggers OnDisable, which returns the building list.
			base.gameObject.SetActive(false);
		}
	}
}
