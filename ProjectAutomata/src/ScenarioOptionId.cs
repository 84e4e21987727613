/*
 * String option whose default is a newly generated GUID on each call, so each default differs.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/UI/New Game Options/Scenario/ID")]
    public class ScenarioOptionId : NewGameOptionString
    {
        public override string GetDefaultValue()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
