/*
 * Look-at movement modes, animated or immediate, and the serializable option flags for a logistics
 * user.
 */
using System;

namespace ProjectAutomata
{
    public enum LookAtMovementType
    {
        ANIMATED = 0, IMMEDIATE
    }

    [Flags]
    [Serializable]
    public enum LogisticsUserOptions
    {
        NONE = 0, AUTO_WH = 1 << 0
    }
}
