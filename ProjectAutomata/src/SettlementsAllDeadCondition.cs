/*
 * End condition that is met when at least one settlement exists and every settlement reports
 * itself dead.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[CreateAssetMenu(fileName = "Settlements All Dead", menuName = "Rise of Industry/End Game/Settlements All Dead")]
	public class SettlementsAllDeadCondition: EndGameCondition
	{
		[TextArea]
		public string title;
		[FormerlySerializedAs("_description")]
		[TextArea(3, 10)]
		public string description;

		public override bool Check()
		{
			// With no settlements at all, the condition is not met.
			if (ManagerBehaviour<SettlementManager>.instance.settlementCount == 0)
				return false;

			foreach (var settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
			{
				if (!settlement.isDead)
				{
					return false;
				}
			}
			return true;
		}

		public override string GetTitle()
		{
			return title;
		}

		public override string GetDescription()
		{
			return description;
		}
	}
}
