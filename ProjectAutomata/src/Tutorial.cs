/*
 * A tutorial asset that holds its world data, step list, free unlocks, AI player count, tech-tree
 * flag, debug start step and completion stat.
 */
using System.Collections.Generic;
using UnityEngine;


namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Tutorial", menuName = "Project Automata/Tutorial")]
    public class Tutorial : ScriptableObject
    {
        public int debugStartFromStep = 0;
        public string tutorialName;
        public bool techTreeEnabled;
        public WorldData worldData;
        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public List<TechTreeUnlock> freeUnlocks;
        public TutorialStep[] steps;
        public int aiPlayerCount = 1;

        /// <summary>
        /// Achievements are switched on only for the stat write, so setting the tutorial stat to 1
        /// can count toward them. They are switched off afterwards, whatever their earlier state.
        /// </summary>
        public void Complete()
        {
            AchievementManager.instance.achievementsEnabled = true;
            _tutorialStat.SetValue(1);
            AchievementManager.instance.achievementsEnabled = false;
        }
        
        public Stat _tutorialStat;
    }
}
