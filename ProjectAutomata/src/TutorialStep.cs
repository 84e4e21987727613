/*
 * A tutorial step asset holding its description, whether it is skipped and left out of the step
 * counts, and its ordered objectives, which can be looked up by guid.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class TutorialStep : ScriptableObject
    {
        public bool hide;
        [TextArea(3, 5)]
        public string description;
        public TutorialObjective[] objectives;

        public bool hasObjectives => objectives.Length != 0;

        public TutorialObjective GetObjectiveByGuid(string guid)
        {
            return objectives.FirstOrDefault(objective => objective.guid == guid);
        }
    }
}
