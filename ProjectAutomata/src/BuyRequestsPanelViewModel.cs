/*
 * Keeps one BuyRequestViewModel per request of the building's wholesaler, plus one trailing row
 * with no request for adding a new one. Update re-syncs this list every frame.
 */
using System.Collections.Generic;
using UnityEngine;
namespace ProjectAutomata
{
	public class BuyRequestsPanelViewModel : BuildingPanelModuleViewModel
	{
		private LazyComponentRef<Wholesaler> _wholesaler = new LazyComponentRef<Wholesaler>();
		public List<BuyRequestViewModel> requests { get; } = new List<BuyRequestViewModel>();
		public Wholesaler wholesaler => !base.building ? null : _wholesaler.Get(base.building);
		private void Update()
		{
			UpdateRequests();
		}
		private void UpdateRequests()
		{
			List<BuyRequest> allRequests = wholesaler.requests;
			int rowCount = allRequests.Count + 1;
			// Rows past count+1 are trimmed from the end. The remaining row models are reused by
			// index and only rebound, so existing objects survive between frames.
			for (int index = requests.Count - 1; index >= rowCount; index--)
			{
				requests.RemoveAt(index);
			}
			for (int i = 0; i < rowCount; i++)
			{
				BuyRequest request = ((i >= allRequests.Count) ? null : allRequests[i]);
				BuyRequestViewModel buyRequestViewModel;
				if (i < requests.Count)
				{
					buyRequestViewModel = requests[i];
				}
				else
				{
					buyRequestViewModel = new BuyRequestViewModel();
					requests.Add(buyRequestViewModel);
				}
				buyRequestViewModel.wholesaler = wholesaler;
				buyRequestViewModel.request = request;
			}
		}
	}
}
