/*
 * Scenario option that supplies an expandable view-model prefab and its button text.
 */
namespace ProjectAutomata
{
	public interface IScenarioOptionExpandable
	{
		INewGameOptionExpandableViewModel GetExpandableViewModelPrefab();
		string buttonText { get; }
	}
}
