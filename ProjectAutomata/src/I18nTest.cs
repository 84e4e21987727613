/*
 * Logs two lookups, which give null unless a language is already loaded, then loads the first
 * language and logs again.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class I18nTest : MonoBehaviour
    {
	    private void Start()
	    {
		    Debug.Log($"Test 1: {I18n.Get("test.key")}");
		    Debug.Log($"Test 2: {I18n.Get("test.key2")}");

		    // Autoload the first language.
		    I18n.LoadLanguage(I18n.GetLanguages()[0]);
		    Debug.Log($"Test 3: {I18n.Get("test.key")}");
	    }
    }
}
