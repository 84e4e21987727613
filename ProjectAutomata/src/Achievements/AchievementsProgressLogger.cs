/*
 * Logs progress toward each achievement that is not yet achieved, whenever the first stat it
 * tracks changes. When the world becomes ready, it subscribes to those stats and records which
 * achievement owns each stat ID. Each change looks up the achievement, prints the value against
 * the goal, and unsubscribes once the achievement is achieved.
 */
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace Achievements {
    public class AchievementsProgressLogger : MonoBehaviour, IWorldReadyListener {

        [Tooltip("Achievements for which every stat change will be logged")]
        public List<Achievement> achievements;

        /// <summary>
        /// Maps a stat ID to the achievement whose first stat it is; if two achievements share a
        /// stat ID, the later one in the list wins.
        /// </summary>
        readonly Dictionary<string, Achievement> _achievementsByStatIDs = new Dictionary<string, Achievement>();

        public void OnWorldBecameReady(bool isLoadedFromSavegame) {

            if (!AchievementManager.instance.achievementsEnabled) {
                Debug.Log($"Achievements disabled, their progress will not be logged");
                return;
            }

            if (achievements == null) {
                return;
            }

            foreach (var achievement in achievements) {
                if (!achievement.achieved) {
                    if (achievement.stats.Count > 0) {
                        Stat stat = achievement.stats[0];

                        _achievementsByStatIDs[stat.statId] = achievement;
                        stat.onStatChanged.AddListener(OnStatChanged);

                    } else {
                        Debug.LogError("Achievement has no stat! " + achievement.name);
                    }
                }
            }
        }

        void OnStatChanged(string id, float value, StatType type, bool local) {

            if(!_achievementsByStatIDs.TryGetValue(id, out Achievement achievement)) {
                return;
            }

            // The listener is removed lazily: it stays until the first change after the
            // achievement is reached, and that change is not logged.
            if (achievement.achieved) {
                achievement.stats[0].onStatChanged.RemoveListener(OnStatChanged);
                return;
            }

            float goal = achievement.GetAchievementValue(achievement.stats[0]);
            Debug.Log("Achievement progress: " + achievement.name + " " + value + "/" + goal);
        }
    }
}
