/*
 * Asset type for one help topic: sort position, title and a body that may contain image tags
 * parsed by HelpPanelEntryViewModel.
 */
using UnityEngine;

namespace ProjectAutomata {
	[CreateAssetMenu(fileName = "New Help Entry", menuName = "Rise of Industry/Help Panel/Help Entry")]
	public class HelpPanelEntry : ScriptableObject {
		public int uiOrder;
		public string title;
		[TextArea(10, int.MaxValue)]
		public string body;
	}
}
