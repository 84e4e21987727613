using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Keeps achievement progress in an IAchievementService. Stats report here; each report is
    /// stored, raised on the stat's onStatChanged, and the achievements using that stat are
    /// unlocked once all their stats reach their goals. achievementsEnabled is saved with the game
    /// (SavegameGameModeData).
    /// </summary>
    public class AchievementManager : ManagerBehaviour<AchievementManager>
    {
        public List<Achievement> achievements = new List<Achievement>();

        public bool achievementsEnabled { get; set; }

        public IAchievementService service { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            service = new LocalAchievementService();
            if (service.Initialize())
            {
                service.RequestData();
            }
        }

        protected override void OnDestroy()
        {
            // The local service leaves stat writes to the next save.
            PlayerPrefs.Save();
            base.OnDestroy();
        }

        public float GetStatValue(Stat stat)
        {
            return service.GetStat(stat.statId, stat.type == StatType.Int);
        }

        public bool IsAchieved(Achievement achievement)
        {
            return service.GetAchievement(achievement.name);
        }

        /// <summary>
        /// Stores the stat whether or not achievements are enabled; Stat.SetValue checks that.
        /// </summary>
        public void SetStatValue(Stat stat, float value, bool onlyIfHigher, bool accumulate)
        {
            float current = GetStatValue(stat);
            float newValue = accumulate ? current + value : value;
            if (onlyIfHigher && newValue < current)
            {
                return;
            }

            if (stat.type == StatType.Int)
            {
                service.SetStat(stat.statId, (int)newValue);
                newValue = (int)newValue;
            }
            else
            {
                service.SetStat(stat.statId, newValue);
            }

            stat.onStatChanged.Invoke(stat.statId, newValue, stat.type, true);

            foreach (Achievement achievement in achievements)
            {
                if (achievement.stats.Contains(stat) && !achievement.achieved && achievement.AreAllStatsCompleted())
                {
                    UnlockAchievement(achievement);
                }
            }
        }

        /// <summary>
        /// Unlocks the achievement whatever its stats and the enabled flag say.
        /// </summary>
        public void UnlockAchievementForced(Achievement achievement)
        {
            UnlockAchievement(achievement);
        }

        private void UnlockAchievement(Achievement achievement)
        {
            service.SetAchievement(achievement.name);
            Debug.Log("Achievement unlocked: " + achievement.name);
        }
    }
}
