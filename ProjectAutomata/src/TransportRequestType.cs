/*
 * Serializable request type where INVALID is 0, so an unset field reads as INVALID.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public enum TransportRequestType
    {
        INVALID,
        DELIVER_TO,
        PICKUP_FROM
    }
}
