/*
 * Contract for a product inventory that can be enumerated as Product entries and is saved as a
 * savegame entity component. Goods move through Put and Pull, either directly by definition and
 * amount or by redeeming a StorageReservationHandle obtained from Reserve. Pending PUT and PULL
 * reservations are counted in FreeSpace and Count or ignored, depending on their flags. Changes
 * are announced through the storage and reservation events, and per-product caps are handled by
 * the MaxAccepted methods.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public interface IProductStorage : IEnumerable<Product>
    {
        int occupiedSlots { get; }
        int freeSlots { get; }
        bool isEmpty { get; }

        event StorageEvent onPull;
        event StorageEvent onPut;
        event ReservationEvent onReserved;
        event ReservationEvent onReservationReleased;

        int GetSlots(ProductDefinition definition = null);
        bool CanTake(ProductDefinition definition, int amount);

        int Put(ProductDefinition definition, int amount, IActor putter = null);
        int Put(StorageReservationHandle reservation);
        int Pull(ProductDefinition definition, int amount, IActor puller = null);
        int Pull(StorageReservationHandle reservation);

        /// <summary>
        /// By default pending PUT reservations reduce free space while PULL reservations are
        /// ignored. Count below uses the opposite defaults.
        /// </summary>
        int FreeSpace(ProductDefinition definition = null, bool ignorePutReservations = false, bool ignorePullReservations = true, IActor reserver = null);
        int Count(ProductDefinition definition = null, bool ignorePutReservations = true, bool ignorePullReservations = false);
        /// <summary>
        /// A call that passes only a definition binds to this overload rather than the flagged one,
        /// because C# prefers the candidate that needs no default arguments filled in.
        /// </summary>
        int Count(ProductDefinition definition = null);
        void Clear(ProductDefinition product = null);

        bool Reserve(ProductDefinition product, int amount, StorageReservationType type, IActor actor, out StorageReservationHandle reservation);
        bool CanReserve(ProductDefinition product, int amount, StorageReservationType type, IActor reserver = null);
        void ReleaseReservations(StorageReservationType type);
        void ReleaseReservation(StorageReservationHandle reservation);
        bool HasReservation(StorageReservationHandle storageReservation);

        List<ProductDefinition> WriteAvailableProducts(List<ProductDefinition> lst);

        void SetMaxAccepted(ProductDefinition product, int value);
        int GetMaxAccepted(ProductDefinition product);
        bool TryGetDefaultMaxAcceptedTo(ProductDefinition product, out int maxAccepted);
        bool TryGetDefaultMaxAcceptedFrom(ProductDefinition product, out int maxAccepted);
        void ClearMaxAccepted();
    }
}
