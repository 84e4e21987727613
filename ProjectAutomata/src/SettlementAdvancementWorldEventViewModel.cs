/*
 * Shows a settlement advancement event. It fills the event's name and description templates with
 * details of the settlement in the event's region, and jumps the camera straight to that region's
 * building.
 */
namespace ProjectAutomata
{
	public class SettlementAdvancementWorldEventViewModel : WorldEventViewModel
	{
		public SettlementAdvancementWorldEventViewModel(StaticWorldEvent worldEvent) : base(worldEvent) {}

		public override string eventName
		{
			get
			{
				if (string.IsNullOrEmpty(worldEvent?.data?.eventName))
				{
					return string.Empty;
				}

				// {0} is the settlement name and {1} is its tier name; missing data gives an empty
				// string instead.
				return string.Format(worldEvent.data.eventName, settlement.settlementName, settlement.tier.tierName);
			}
		}

		public override string eventDescription
		{
			get
			{
				if (string.IsNullOrEmpty(worldEvent?.data?.description))
				{
					return string.Empty;
				}

				return string.Format(worldEvent.data.description, settlement.settlementName);
			}
		}

		private SettlementBase settlement { get => worldEvent.region.settlement; }

		public override void MoveCamera()
		{
			ManagerBehaviour<CameraManager>.instance.LookAt(worldEvent.region.regionalBuilding, LookAtMovementType.IMMEDIATE, 1.0F);
		}
	}
}
