/*
 * String option with a serialized default and maxLength; the Area subclass only adds its own asset
 * menu entry.
 */
using System;
using UnityEngine;

using UnityEngine.UI;

namespace ProjectAutomata
{
    [CreateAssetMenu( menuName = "Rise of Industry/UI/New Game Options/String" )]
	public class NewGameOptionString : NewGameOptionGeneric<string>
	{
		public string defaultValue;
		public int maxLength;
        
        public override String GetDefaultValue()
        {
            return defaultValue;
        }
	}
	
    [CreateAssetMenu( menuName = "Rise of Industry/UI/New Game Options/String (Area)" )]
	public class NewGameOptionStringArea : NewGameOptionString
	{
	}
}
