/*
 * Passes once the building's ModuleOwner has at least one module.
 */
namespace ProjectAutomata
{
	public class ModuleOwnerRequireModules : BuildingRequirement
	{
		protected override void Awake()
		{
			base.Awake();

			_moduleOwner = GetComponent<ModuleOwner>();
		}

		public override bool IsRequirementMet()
		{
			return _moduleOwner.moduleCount > 0;
		}

		private ModuleOwner _moduleOwner;
	}
}
