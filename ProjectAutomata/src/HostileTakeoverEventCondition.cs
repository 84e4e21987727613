/*
 * Ends the game when a hostile takeover event names the active player's actor as the original
 * owner. Other takeover events leave the condition unmet.
 */
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/End Game/Hostile Takeover", fileName = "Hostile Takeover")]
	public class HostileTakeoverEventCondition: EndGameEventCondition<HostileTakeoverEvent>
	{
		[TextArea]
		public string title;
		[TextArea(3, 10)]
		public string description;

		public override string GetDescription()
		{
			return description;
		}

		public override string GetTitle()
		{
			return title;
		}

		/// <summary>
		/// Compares the event's original owner with Player.activeActor.
		/// </summary>
		protected override bool Check(HostileTakeoverEvent e)
		{
			return e.originalOwner == Player.activeActor;
		}
	}
}
