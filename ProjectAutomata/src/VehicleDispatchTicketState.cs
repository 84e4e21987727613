/*
 * Dispatch ticket states where INVALID is 0, the default for an unset field.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public enum VehicleDispatchTicketState
    {
        INVALID, NEW, DOING, DONE, CANCELED
    }
}
