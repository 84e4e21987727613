/*
 * Asset type for the scenario buildings option, pairing ValueMaskOptionData with the buildings
 * mask view; all behavior is inherited.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Scenario/Buildings")]
    public class ScenarioOptionBuildings : NewGameOptionExpandable<ValueMaskOptionData, ValueMaskListViewUIBuildings>
    {
    }
}
