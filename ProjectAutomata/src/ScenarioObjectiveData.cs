namespace ProjectAutomata
{
	// NOTE: Implementing classes should be decorated with [SavegameSpecialSerialized]
	[SavegameSpecialSerialized]
	public interface IScenarioConstraintData
	{
		/// <summary>
		/// Clone must return an independent copy so that edits do not leak between scenarios.
		/// </summary>
		IScenarioConstraintData Clone();
	}
	
	// NOTE: Implementing classes should be decorated with [SavegameSpecialSerialized]
	[SavegameSpecialSerialized]
	public interface IScenarioObjectiveData
	{
		/// <summary>
		/// Decides whether this objective is required or optional.
		/// </summary>
		ScenarioObjectiveBoolLogicType boolLogicType { get; set; }
		IScenarioObjectiveData Clone();
	}
}
