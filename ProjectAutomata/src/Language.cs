/*
 * Asset naming one language: a keycode, which I18n compares with "en-US" to pick the default, and
 * a display name.
 */
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(fileName = "Language", menuName = "Rise of Industry/I18n/Language")]
    public class Language : ScriptableObject {
	    [NonLocalizedField]
        public string keycode;

	    [NonLocalizedField]
        public string displayName;
    }
}
