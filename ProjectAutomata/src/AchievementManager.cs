using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Keeps achievement progress in an IAchievementService (LocalAchievementService: no platform
    /// is called). Stats report here; each new value is stored, raised on the stat's
    /// onStatChanged, and the achievements using that stat are unlocked once all their stats
    /// reach their goals. achievementsEnabled is saved with the game (SavegameGameModeData).
    /// </summary>
    public class AchievementManager : ManagerBehaviour<AchievementManager>
    {
        public List<Achievement> achievements = new List<Achievement>();

        public bool achievementsEnabled { get; set; }

        private LocalAchievementService _service;

        protected override void Awake()
        {
            base.Awake();
            _service = new LocalAchievementService();
            if (_service.Initialize())
            {
                _service.RequestData();
            }
        }

        protected override void OnDestroy()
        {
            _service.StoreStats();
            base.OnDestroy();
        }

        public float GetStatValue(Stat stat)
        {
            return _service.GetStat(stat.statId, stat.type == StatType.Int);
        }

        public bool IsAchieved(Achievement achievement)
        {
            return _service.GetAchievement(achievement.name);
        }

        /// <summary>
        /// A counting stat adds the value; any other stat takes it only when it beats the stored
        /// one. Stat.SetValue checks that achievements are enabled.
        /// </summary>
        public void ReportStatValue(Stat stat, float value, bool showStatToast, bool doCloudUpdate)
        {
            float current = GetStatValue(stat);
            if (stat.accumulate)
            {
                value += current;
            }
            else if (value <= current)
            {
                return;
            }

            StoreStatValue(stat, value, showStatToast, doCloudUpdate);
        }

        /// <summary>
        /// Raises the stat to goal (a stat already past it keeps its value), whether or not
        /// achievements are enabled.
        /// </summary>
        public void CompleteStat(Stat stat, float goal)
        {
            StoreStatValue(stat, Mathf.Max(GetStatValue(stat), goal), false, true);
        }

        /// <summary>
        /// Unlocks the achievement whatever its stats and the enabled flag say.
        /// </summary>
        public void UnlockAchievementForced(Achievement achievement)
        {
            UnlockAchievement(achievement);
        }

        private void StoreStatValue(Stat stat, float value, bool showStatToast, bool doCloudUpdate)
        {
            if (stat.type == StatType.Int)
            {
                value = (int)value;
                _service.SetStat(stat.statId, (int)value);
            }
            else
            {
                _service.SetStat(stat.statId, value);
            }

            if (doCloudUpdate)
            {
                _service.StoreStats();
            }

            if (showStatToast)
            {
                Debug.Log("Stat progress: " + stat.statId + " " + value);
            }

            stat.onStatChanged.Invoke(stat.statId, value, stat.type, !doCloudUpdate);

            foreach (Achievement achievement in achievements)
            {
                if (achievement.stats.Contains(stat) && !achievement.achieved && achievement.AreAllStatsCompleted())
                {
                    UnlockAchievement(achievement);
                }
            }
        }

        private void UnlockAchievement(Achievement achievement)
        {
            _service.SetAchievement(achievement.name);
            Debug.Log("Achievement unlocked: " + achievement.name);
        }
    }
}
