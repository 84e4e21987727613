/*
 * Per-button visibility flags that MainUIToolbar reads each frame. Each set flag adds a condition,
 * and alwaysVisible drops the headquarters requirement.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class MainUIToolButton : MonoBehaviour
    {
        public bool alwaysVisible;
        public bool onlyWhenTechEnabled;
        public bool onlyForScenario;
        public bool onlyIfNotEditingScenario;
        public bool onlyWithState;
    }
}
