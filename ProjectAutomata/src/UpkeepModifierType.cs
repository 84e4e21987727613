/*
 * Flags that select which upkeep modifiers apply, where ALL combines all three bits for a value of
 * 7.
 */
using System;

namespace ProjectAutomata
{
    [Flags]
    public enum UpkeepModifierType 
    {
        NONE = 0,
        DIFFICULTY = 1 << 0,
        ACTOR_MODIFIERS = 1 << 1,
        BUILDING_EFFICIENCY = 1 << 2,
        ALL = DIFFICULTY | ACTOR_MODIFIERS | BUILDING_EFFICIENCY
    }
}
