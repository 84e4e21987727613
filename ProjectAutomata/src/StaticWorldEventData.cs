/*
 * Defines an editor-created asset for a static world event. It adds a type, a list of opposing
 * events, a flag that allows several instances at once, and separate settings for the easy, normal
 * and hard difficulties. A context-menu command, enabled only in play mode, triggers the event for
 * the active player's agent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New World Event", menuName = "Project Automata/World Event")]
    [SavegameGameDataObject(gameDataType = "worldEvents")]
    public class StaticWorldEventData : WorldEventDataBase
    {
        public WorldEventType type = WorldEventType.Neutral;
        public List<StaticWorldEventData> opposite;
        public bool allowMultiple = false;

        [Header("DIFFICULTY")]
        public WorldEventDataDifficulty easy;
        public WorldEventDataDifficulty normal;
        public WorldEventDataDifficulty hard;

        [ContextMenu("Trigger")]
        private void Trigger()
        {
            ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(this, Player.activeActor.worldEvents);
        }

        [ContextMenu("Trigger", true)]
        private bool ValidateTrigger()
        {
            // Keeps the Trigger menu item disabled outside play mode, where no manager instance is
            // running.
            return Application.isPlaying;
        }

        public IEnumerable<WorldEventDataDifficulty> GetDifficulties()
        {
            // Yields the difficulties in the fixed order easy, normal, hard, matching the indices
            // used by GetDifficulty.
            yield return easy;
            yield return normal;
            yield return hard;
        }

        public WorldEventDataDifficulty GetDifficulty(int difficulty)
        {
            // Maps 0, 1 and 2 to easy, normal and hard. Any other value, such as 3 or -1, throws
            // ArgumentOutOfRangeException.
            switch (difficulty)
            {
                case 0:
                    return easy;
                case 1:
                    return normal;
                case 2:
                    return hard;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
