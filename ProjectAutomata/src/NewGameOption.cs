/*
 * Base asset for one new-game setting. Its id is simply the asset name, so the screens look option
 * values up by asset name, and renaming the asset changes that key.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	public class NewGameOption : ScriptableObject
	{
		public int uiOrdering = 0;
        
        [GameDataObjectProperty]
		public NewGameOptionTag[] tags;
        
        [Header("Config")]
        public bool hidden = false;
        
        public string displayName;
        public bool remember;
        public bool saved = true;
		
		[TextArea]
		public string description;
		
		public string id
		{
			get
			{
				return base.name;
			}
		}
	}
}
