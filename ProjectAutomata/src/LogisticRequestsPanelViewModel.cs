/*
 * Keeps a list of request view models in step with the building's endpoint requests on every
 * Update. One extra trailing entry with a null request serves as an empty slot. Existing view
 * models are reused by index and rebound, and surplus ones are trimmed from the end. The class
 * also switches the endpoint's pull status on or off.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata {
	/// <summary>
	/// View model for the logistic requests panel module
	/// </summary>
	public class LogisticRequestsPanelViewModel : BuildingPanelModuleViewModel {

		#region View bound properties

		public LogisticNetworkEndpoint endpoint => !building ? null : _endpoint.Get(building);
		public MultiModuleOwner logisticsOwner => !building ? null : _logisticsOwner.Get(building);
		public List<LogisticRequestViewModel> requests { get; } = new List<LogisticRequestViewModel>();
		public bool isPullDisabled => endpoint?.isPullDisabled ?? false;

		#endregion
		
		#region Delegate property getters

		private LazyComponentRef<LogisticNetworkEndpoint> _endpoint;
		private LazyComponentRef<MultiModuleOwner> _logisticsOwner;

		#endregion
		
		#region Methods

		public void DisablePullFromEndpoint() { endpoint?.SetPullStatus(false); }
		public void EnablePullFromEndpoint() { endpoint?.SetPullStatus(true); }
		
		#endregion

		#region Events: Listening to game-specific events

		private void Update() {
			UpdateRequests();
		}

		#endregion
		
		private void UpdateRequests() {
			
			var endpointRequests = endpoint.requests;
			
			// The +1 reserves the empty row. For example, 3 endpoint requests yield 4 view models,
			// and the last has a null request.
			var totalRequests = endpointRequests.count + 1;

			// Remove unused
			for (var i = requests.Count - 1; i >= totalRequests; i--) {
				requests.RemoveAt(i);
			}

			// Add required view models
			for (var i = 0; i < totalRequests; i++) {
				// Determine request for view model
				var request = i < endpointRequests.count ? endpointRequests[i] : null;

				LogisticRequestViewModel viewModel;
				// Reuse by index means the view model at position i is rebound each frame to
				// whichever request now sits at i.
				if (i < requests.Count) {
					viewModel = requests[i];
				} else {
					viewModel = new LogisticRequestViewModel();
					requests.Add(viewModel);
				}
				
				viewModel.endpoint = endpoint;
				viewModel.request = request;
				viewModel.context = LogisticRequestViewModelContext.REQUESTS_MODULE;
			}
		}
	}
}
