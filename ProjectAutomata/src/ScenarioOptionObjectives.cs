/*
 * Asset type for the scenario objectives option, pairing ScenarioOptionObjectivesData with its
 * list view; all behavior is inherited.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Scenario/Objective")]
    public class ScenarioOptionObjectives : NewGameOptionExpandable<ScenarioOptionObjectivesData, ScenarioObjectivesListViewUI>
    {
    }
}
