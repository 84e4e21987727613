/*
 * Pathfinder behaviour flags over uint that combine bitwise. DEFAULT equals NONE, so no option is
 * set unless one is requested. For example, MULTITHREADED together with USE_CACHE is 3.
 */
using System;

namespace ProjectAutomata
{
    [Flags]
    public enum PathfinderOptions : uint
    {
        NONE = 0u,

        MULTITHREADED = 1u << 0,
        USE_CACHE = 1u << 1,
        ANALYSIS = 1u << 2,
        DISABLE_NON_ADJACENT = 1u << 3,
        PROHIBIT_NON_45DEGREE_TURNS = 1u << 4,
        REVERSED_PATH = 1u << 5,
        CHECK_DIAGONAL_PATHS = 1u << 6,
        TAKE_FIRST_PATH_IN_DISTANCE = 1u << 7,
        
        DEFAULT = NONE,
    }
}
