using System;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Achievement service that calls no platform: stats and unlocked achievements are kept in
    /// PlayerPrefs, so they last across games like a store's per-user data. An unlock is written
    /// to disk at once; stats when StoreStats is called.
    /// </summary>
    public class LocalAchievementService : IAchievementService
    {
        private const string StatPrefix = "Achievements_Stat_";
        private const string AchievementPrefix = "Achievements_Unlocked_";

        public bool initialized { get; private set; }

        public event Action onDataReceived;

        public bool Initialize()
        {
            initialized = true;
            return true;
        }

        /// <summary>
        /// The data is local, so it is reported as received at once.
        /// </summary>
        public void RequestData()
        {
            onDataReceived?.Invoke();
        }

        public bool GetAchievement(string id)
        {
            return PlayerPrefs.GetInt(AchievementPrefix + id, 0) == 1;
        }

        public void SetAchievement(string id)
        {
            PlayerPrefs.SetInt(AchievementPrefix + id, 1);
            PlayerPrefs.Save();
        }

        public void SetStat(string id, float value)
        {
            PlayerPrefs.SetFloat(StatPrefix + id, value);
        }

        public void SetStat(string id, int value)
        {
            PlayerPrefs.SetInt(StatPrefix + id, value);
        }

        public void StoreStats()
        {
            PlayerPrefs.Save();
        }

        public float GetStat(string name, bool integer = false)
        {
            return integer ? PlayerPrefs.GetInt(StatPrefix + name, 0) : PlayerPrefs.GetFloat(StatPrefix + name, 0f);
        }
    }
}
