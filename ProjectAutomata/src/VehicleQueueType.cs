/*
 * Serializable vehicle queue kind: going back home or dispatch.
 */
using System;

namespace ProjectAutomata
{
    [Serializable]
    public enum VehicleQueueType
    {
        GOING_BACK_HOME,
        DISPATCH
    }
}
