/*
 * Result of a building queue request: SUCCEEDED (0) or FAILED (1).
 */
namespace ProjectAutomata
{
	public enum BuildingQueueRequestState
	{
		SUCCEEDED,
		FAILED
	}
}
