/*
 * Holds a maximize flag for bindings. It resets to maximizeDefault each time the object is
 * enabled, and ToggleMinimize flips it.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class MinimizeMaximizeUI : MonoBehaviour
    {
        public bool maximizeDefault;

        public bool maximize { get; set; }
        private void OnEnable()
        {
            maximize = maximizeDefault;
        }

        public void ToggleMinimize()
        {
            maximize = !maximize;
        }
    }
}
