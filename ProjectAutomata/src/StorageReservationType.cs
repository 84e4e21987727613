using System;

namespace ProjectAutomata
{
    // Reservation is, something to reserve storage, aka "reserving the amount to pickup".
    [Serializable]
    public enum StorageReservationType
    {
        /// <summary>
        /// PULL reserves an amount to take and PUT reserves space to fill.
        /// </summary>
        PULL,
        PUT
    }
}
