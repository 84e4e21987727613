/*
 * Logs the same message when disabled and when destroyed, to trace when the component goes away.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class DestroyTracker : MonoBehaviour {
        private void OnDisable() {
            Debug.Log("Destroy tracker");
        }

        private void OnDestroy() {
            Debug.Log("Destroy tracker");
        }
    }
}
