/*
 * Relays I18n's lateLanguageChanged event to an inspector UnityEvent, so its listeners run after
 * every languageChanged handler. Subscribing in Awake creates I18n if it does not exist yet.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata {
    public class LanguageChangedEventTrigger : MonoBehaviour {
	    [System.Serializable]
	    public class LanguageChangedEvent : UnityEvent<Language> {
	    }

	    public LanguageChangedEvent onLanguageChanged;

	    private void Awake() {
		    I18n.instance.lateLanguageChanged += OnLateLanguageChanged;
	    }

	    private void OnDestroy() {
		    // During shutdown, instance returns null, so this skips unsubscribing rather than
		    // creating a new I18n.
		    if (I18n.instance) {
			    I18n.instance.lateLanguageChanged -= OnLateLanguageChanged;
		    }
	    }

	    private void OnLateLanguageChanged(Language language) {
		    onLanguageChanged.Invoke(language);
	    }
    }
}
