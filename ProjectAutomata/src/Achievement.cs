using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// An achievement, identified by its asset name. It is earned once every stat in stats has
    /// reached its goal, the entry with the same index in statGoals.
    /// </summary>
    [CreateAssetMenu(fileName = "New Achievement", menuName = "Project Automata/Achievements/Achievement")]
    public class Achievement : ScriptableObject
    {
        public List<Stat> stats = new List<Stat>();
        public List<float> statGoals = new List<float>();

        public bool achieved => AchievementManager.instance && AchievementManager.instance.IsAchieved(this);

        /// <summary>
        /// The goal of the given stat, or 0 for a stat this achievement does not use.
        /// </summary>
        public float GetAchievementValue(Stat stat)
        {
            int index = stats.IndexOf(stat);
            if (index < 0 || index >= statGoals.Count)
            {
                return 0f;
            }

            return statGoals[index];
        }

        /// <summary>
        /// Raises every stat to its goal, even while achievements are disabled.
        /// </summary>
        public void SetAllStatValuesToCompleted()
        {
            AchievementManager manager = AchievementManager.instance;
            if (!manager)
            {
                return;
            }

            foreach (Stat stat in stats)
            {
                manager.CompleteStat(stat, GetAchievementValue(stat));
            }
        }

        public bool AreAllStatsCompleted()
        {
            foreach (Stat stat in stats)
            {
                if (stat.value < GetAchievementValue(stat))
                {
                    return false;
                }
            }

            return stats.Count > 0;
        }
    }
}
