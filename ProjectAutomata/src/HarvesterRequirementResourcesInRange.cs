/*
 * Passes whenever the attached Harvester's HasResources returns true.
 */
namespace ProjectAutomata
{
	public class HarvesterRequirementResourcesInRange : BuildingRequirement
	{
		protected override void Awake()
		{
			base.Awake();

			_harvester = GetComponent<Harvester>();
		}

		public override bool IsRequirementMet()
		{
			return _harvester.HasResources();
		}

		private Harvester _harvester;
	}
}
