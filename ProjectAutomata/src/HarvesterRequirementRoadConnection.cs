/*
 * Passes when the harvester has no hub, or when a road path to the hub exists or is still being
 * searched for.
 */
namespace ProjectAutomata
{
	public class HarvesterRequirementRoadConnection : BuildingRequirement
	{
		protected override void Awake()
		{
			base.Awake();

			_harvester = GetComponent<Harvester>();
		}

		public override bool IsRequirementMet()
		{
			return !_harvester.hub || _harvester.transport.HasPathOrIsFindingPath(_harvester.hub.logistics, ConnectivityNetworks.Road);
		}

		private Harvester _harvester;

		private bool _hasPath;
	}
}
