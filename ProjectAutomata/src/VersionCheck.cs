/*
 * Keeps one instance that persists across scene loads and lets private builds toggle the version
 * display with an input button. The static visibility flags come from that toggle and from the
 * build's release type.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace ProjectAutomata
{
    public class VersionCheck : MonoBehaviour
    {
        public static bool mainMenuVersionVisible => !_userVersionDisabled;

        public static bool inGameVersionVisible
        {
            // Public releases hide the in-game version even when it is not toggled off.
            get { return !_userVersionDisabled && version.releaseType != GameVersion.ReleaseType.PUBLIC; }
        }

        public static bool notUpToDateWarningVisible => false;

        private static GameVersion version => GameVersion.Get();
        
        private bool canToggleVersion => version.releaseType == GameVersion.ReleaseType.PRIVATE;
        
        private static bool _userVersionDisabled = false;

        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton toggleVersionButton;

        void Awake()
        {
            // A later copy, for example from reloading the scene, destroys itself and keeps the
            // first.
            if (FindObjectsOfType<VersionCheck>().Length > 1)
            {
                Destroy(gameObject);
                return;
            }
            
            DontDestroyOnLoad(gameObject);
        }

        void Update()
        {
            if (canToggleVersion && InputManager.GetButtonDown(toggleVersionButton))
            {
                // Static, so the toggle is shared with the visibility flags read by the view
                // model.
                _userVersionDisabled = !_userVersionDisabled;
            }
        }
    }
}
