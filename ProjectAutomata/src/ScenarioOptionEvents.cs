/*
 * Asset type for the scenario events option, pairing its data with ScenarioEventsListViewUI; all
 * behavior is inherited.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Scenario/Events")]
    public class ScenarioOptionEvents : NewGameOptionExpandable<ScenarioOptionEventData, ScenarioEventsListViewUI>
    {
    }
}
