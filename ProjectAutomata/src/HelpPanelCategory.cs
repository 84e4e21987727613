/*
 * Asset type for one help-panel category: its display name, sort position among categories, and
 * the entries it contains.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
	[CreateAssetMenu(fileName = "New Help Category", menuName = "Rise of Industry/Help Panel/Help Category")]
	public class HelpPanelCategory : ScriptableObject {
		/// <summary>
		/// This field hides the inherited Object.name, so name read through this type gives this
		/// serialized value.
		/// </summary>
		public string name;
		public int uiOrder;
		public List<HelpPanelEntry> entries = new List<HelpPanelEntry>();
	}
}
