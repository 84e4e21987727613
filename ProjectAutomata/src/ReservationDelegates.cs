using System;
using UnityEngine;

namespace ProjectAutomata
{
    // Delegate called when the amount stored of a mineablePrefab change.
    public delegate void ResourceAmountChangedEventHandler(IMineable mineable, int amount);

    /// <summary>
    /// Raised with the reservation handle that changed.
    /// </summary>
    public delegate void ReservationEvent(StorageReservationHandle reservation);
}
