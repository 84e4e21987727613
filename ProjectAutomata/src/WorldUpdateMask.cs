/*
 * Flags over uint that name which world subsystems need updating.
 */
using System;

namespace ProjectAutomata
{
    [Flags]
    public enum WorldUpdateMask : uint
    {
        NONE = 0,
        BLOCKMASK = 1 << 0,
        WATER = 1 << 1,
        VISUALS = 1 << 2,
        COLLIDER = 1 << 3,
        WORMHOLES = 1 << 4,
        NETWORK_TILE_PLACED = 1 << 5,
        NETWORK_TILE_REMOVED = 1 << 6,
        NETWORK_TILE_CHANGED = 1 << 7,
        RESOURCES = 1 << 8,
        /// <summary>
        /// Combines placed and removed tiles only, so NETWORK_TILE_CHANGED is not part of it.
        /// </summary>
        TILE_UPDATE = NETWORK_TILE_PLACED | NETWORK_TILE_REMOVED,
        /// <summary>
        /// Sets bits 0 through 6 and bit 8, giving 383, so NETWORK_TILE_CHANGED is excluded here
        /// too.
        /// </summary>
        ALL = BLOCKMASK | WATER | VISUALS | COLLIDER | WORMHOLES | TILE_UPDATE | RESOURCES,
        /// <summary>
        /// Clears VISUALS, bit 2, from ALL: 383 minus 4 gives 379.
        /// </summary>
        ALL_NOVISUALS = ALL & ~VISUALS
    }
}
