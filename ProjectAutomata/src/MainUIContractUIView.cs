using System;
using UnityEngine;

namespace ProjectAutomata {
	/// <summary>
	/// A UI view for <see cref="Contract"/>s suitable for usage in the Main UI (for use in Views property!).
	/// </summary>
	public class MainUIContractUIView : ContractUIView {

		public string progressText { get; }
		public string offerText { get; }

		public string progressString { get {
			if (contract == null) {
				return String.Empty;
			}
			// A malformed format string falls back to the raw text instead of throwing into the
			// UI.
			try {
				return contract.active ? 
					string.Format(progressText, contract.delivered, this.amount) : 
					string.Format(offerText, this.amount, contract.issuer.actorName);
			} catch (FormatException e) {
				return contract.active ?
					progressText : 
					offerText;
			}
		} }

#region Constructor

		public MainUIContractUIView(string progressText, string offerText, Contract contract = null) : base(contract) {
			this.progressText = progressText;
			this.offerText = offerText;
		}
		#endregion
		
	}
}
