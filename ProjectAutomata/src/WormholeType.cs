/*
 * Wormhole kinds: bridge, tunnel or none, with NONE last at 2.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public enum WormholeType
    {
        BRIDGE, TUNNEL, NONE
    }
}
