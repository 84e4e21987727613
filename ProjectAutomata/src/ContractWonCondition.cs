/*
 * Matches auction wins whose reward is a contract, optionally only when a human player won, and
 * passes the contract target's building name on under the key "target".
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata {
	[CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Contract Won")]
	public class ContractWonCondition : HelpCondition<AuctionWonEvent> {
		public bool playerWinOnly;
		
		protected override bool Handle(AuctionWonEvent e, IDictionary<string, object> arguments) {
			if (playerWinOnly && !(e.actor is HumanPlayer)) {
				return false;
			}

			var contractReward = e.auction.reward as ContractAuctionReward;
			if (contractReward == null) {
				return false;
			}

			// IDictionary.Add throws if "target" is already present in the arguments.
			arguments.Add("target", contractReward.contract.target.buildingName);

			return true;
		}
	}
}
