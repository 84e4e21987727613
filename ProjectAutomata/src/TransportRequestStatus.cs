/*
 * Serializable request status where INVALID is 0, so an unset field reads as INVALID.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public enum TransportRequestStatus
    {
        INVALID,
        NEW,
        STARTED,
        FAILED,
        SUCCEEDED
    }
}
