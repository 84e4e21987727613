/*
 * Passes on every console-command event with no filtering, so any executed console command
 * satisfies it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata {
	[CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Cheat Used")]
	public class CheatsUsedCondition : HelpCondition<ConsoleCommandExecutedEvent> {
		protected override bool Handle(ConsoleCommandExecutedEvent e, IDictionary<string, object> arguments) {
			return true;
		}
	}
}
