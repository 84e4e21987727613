/*
 * Placement check result, ranging from VALID through WARNING to CANNOT_PLACE.
 */
namespace ProjectAutomata
{
	public enum BuildingValidationResponse
	{
		VALID,
		WARNING,
		CANNOT_PLACE
	}
}
