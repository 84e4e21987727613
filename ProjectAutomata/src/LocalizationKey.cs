/*
 * Component that pins the key for a target object. HardcodedLocalizationTable applies it last.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class LocalizationKey : MonoBehaviour 
	{
		public Object target;
		public string key;
	}
}
