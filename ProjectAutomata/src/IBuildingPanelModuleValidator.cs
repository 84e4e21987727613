/*
 * Picks the panel modules it is responsible for, then tells whether each one is valid.
 */
namespace ProjectAutomata
{
	public interface IBuildingPanelModuleValidator
	{
		bool IsValidatorForModule(BuildingPanelModule module);

		bool ValidateModule(BuildingPanelModule module);
	}
}
