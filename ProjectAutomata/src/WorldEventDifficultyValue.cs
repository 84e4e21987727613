/*
 * Serializable world event difficulty entry: an int effect and a float chance modifier.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public struct WorldEventDifficultyValue
    {
        public int effect;
        public float chanceModifier;
    }
}
