/*
 * Float option whose default comes from the serialized defaultValue.
 */
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// An option that returns a percentage.
    /// </summary>
    [CreateAssetMenu( menuName = "Rise of Industry/UI/New Game Options/Scenario/Percentage" )]
	public class NewGameOptionPercentage : NewGameOptionGeneric<float>
	{
        public float defaultValue;
        
        public override float GetDefaultValue()
        {
            return defaultValue;
        }
	}
}
