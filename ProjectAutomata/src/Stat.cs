using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    /// <summary>
    /// One achievement stat, identified by statId. Trackers report values through SetValue; the
    /// AchievementManager keeps them in its achievement service and checks the achievements that
    /// use the stat. Nothing is recorded while achievements are disabled.
    /// </summary>
    [CreateAssetMenu(fileName = "New Stat", menuName = "Project Automata/Achievements/Stat")]
    public class Stat : ScriptableObject
    {
        /// <summary>
        /// Arguments: stat id, new value, stat type, and whether the change is only local (not
        /// yet stored by the service).
        /// </summary>
        [Serializable]
        public class StatChangedEvent : UnityEvent<string, float, StatType, bool> { }

        public string statId;
        public StatType type;

        /// <summary>
        /// A counting stat adds each reported value to the stored one (two trips of 1 give 2);
        /// any other stat keeps the highest value reported (the best balance, the longest tunnel).
        /// </summary>
        public bool accumulate;

        /// <summary>
        /// Game modules the stat can be earned in; an empty list means every module.
        /// </summary>
        public List<GameModule> gameModules = new List<GameModule>();

        public StatChangedEvent onStatChanged = new StatChangedEvent();

        /// <summary>
        /// The stored value, or 0 without an AchievementManager.
        /// </summary>
        public float value => AchievementManager.instance ? AchievementManager.instance.GetStatValue(this) : 0f;

        /// <summary>
        /// showStatToast announces the new progress; doCloudUpdate has the service store it at
        /// once. Money values come as double and are stored as float.
        /// </summary>
        public void SetValue(double value, bool showStatToast = false, bool doCloudUpdate = false)
        {
            AchievementManager manager = AchievementManager.instance;
            if (!manager || !manager.achievementsEnabled)
            {
                return;
            }

            manager.ReportStatValue(this, (float)value, showStatToast, doCloudUpdate);
        }

        public bool IsSupportedByActiveGameModule()
        {
            if (gameModules == null || gameModules.Count == 0)
            {
                return true;
            }

            GameModuleRepository repository = CachedManagerBehaviour<GameModuleRepository>.instance;
            if (!repository)
            {
                return false;
            }

            return gameModules.Exists(repository.IsModuleCurrentlyActive);
        }
    }
}
