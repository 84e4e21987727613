/*
 * Passes when the harvester has no hub, and otherwise only while the hub building has its CanWork
 * flag set; the hub building is cached once it is found.
 */
namespace ProjectAutomata
{
	public class HarvesterRequirementEnabledHub : BuildingRequirement
	{
		protected override void Awake()
		{
			base.Awake();

			_harvester = GetComponent<Harvester>();
		}

		public override bool IsRequirementMet()
		{
			if (_hubBuilding == null)
			{
				_hubBuilding = _harvester.hub?.building;
			}
			return _hubBuilding?.IsStateFlagSet(BuildingStateFlags.CanWork) ?? true;
		}

		private Harvester _harvester;

		private Building _hubBuilding;
	}
}
