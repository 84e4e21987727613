/*
 * Shows a PR and marketing action for a settlement as a world event with no underlying event
 * object. The name, icon and description come from the constructor arguments, the event type is
 * always good, and the camera moves to the settlement's contract target.
 */
using SVGImporter;

namespace ProjectAutomata
{
	public class PrAndMarketingWorldEventViewModel : WorldEventViewModel
	{
		private SVGAsset _icon;
		private string _name;
		
		public PrAndMarketingEvent prAndMarketingEvent { get; set; }
		public Settlement settlement { get; set; }

		public PrAndMarketingWorldEventViewModel(string name, SVGAsset icon, Settlement settlement, PrAndMarketingEvent prAndMarketingEvent) : base(null)
		{
			_name = name;
			_icon = icon;
			this.settlement = settlement;
			this.prAndMarketingEvent = prAndMarketingEvent;
		}

		/// <summary>
		/// The name is a format string whose {0} is filled with the settlement name.
		/// </summary>
		public override string eventName => string.Format(_name, settlement.settlementName);
		public override SVGAsset icon => _icon;
		public override string eventDescription => prAndMarketingEvent.GetFormattedDescription(settlement);
		public override WorldEventType eventType => WorldEventType.Good;

		public override void MoveCamera()
		{
			// The camera moves only when a contract target is present; otherwise nothing happens.
			if (settlement.buildings.contractTarget)
			{
				ManagerBehaviour<CameraManager>.instance.LookAt(settlement.buildings.contractTarget.building, LookAtMovementType.ANIMATED, 1.0F);
			}
		}
	}
}
