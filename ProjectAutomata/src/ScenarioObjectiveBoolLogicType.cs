/*
 * Serializable choice of whether a scenario objective is normal or optional.
 */
namespace ProjectAutomata
{
	[System.Serializable]
	public enum ScenarioObjectiveBoolLogicType
	{
		Normal,
		Optional,
	}
}
