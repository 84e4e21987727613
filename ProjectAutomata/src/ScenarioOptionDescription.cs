/*
 * Scenario subtype of WorldOptionDescription that adds no members.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ScenarioOptionDescription : WorldOptionDescription
    {
    }
}
