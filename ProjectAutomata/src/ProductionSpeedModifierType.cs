/*
 * Flags that choose which production speed modifiers apply, where ALL is 3 because it sets both
 * bits.
 */
using System;

namespace ProjectAutomata
{
    [Flags]
    public enum ProductionSpeedModifierType
    {
        NONE = 0,
        ACTOR_MODIFIERS = 1 << 0,
        BUILDING_EFFICIENCY = 1 << 1,
        ALL = ACTOR_MODIFIERS | BUILDING_EFFICIENCY,
    }
}
