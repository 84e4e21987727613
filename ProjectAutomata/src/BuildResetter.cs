using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    /// <summary>
    /// This script should be used for image or animation changes for any build that
    /// will be required to be changed every version release.
    /// </summary>
    public abstract class BuildResetter : MonoBehaviour, ISerializationCallbackReceiver
    {
        /// <summary>
        /// The stored value that is compared with PlayerPrefs. A new GUID makes ResetBuild run once
        /// more on each player's next launch.
        /// </summary>
        [FormerlySerializedAs("prefValue")] public string resetKey = Guid.NewGuid().ToString();

        protected abstract string ResetKey { get; }

        protected virtual void Awake()
        {
            // The comparison ignores case. If the values match, this build has already been reset.
            if (string.Equals(PlayerPrefs.GetString(ResetKey, string.Empty), resetKey, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // The key is saved before ResetBuild, so a ResetBuild that throws is not tried again.
            PlayerPrefs.SetString(ResetKey, resetKey);
            ResetBuild();
        }

        protected abstract void ResetBuild();

        [ContextMenu("Randomize Reset Key")]
        void RandomizeResetKey()
        {
            resetKey = Guid.NewGuid().ToString();
        }

        public void OnBeforeSerialize()
        {
            // A key that is empty gets a new GUID before it is saved.
            if (string.IsNullOrEmpty(resetKey))
            {
                RandomizeResetKey();
            }
        }

        public void OnAfterDeserialize()
        {
            
        }
    }
}
