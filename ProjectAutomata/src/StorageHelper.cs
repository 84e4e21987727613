/*
 * Extension methods that apply a ProductList to an IProductStorage as one batch. Put and Pull
 * check the whole list first and then act entry by entry. CanStore and CanReserveAll stop at the
 * first entry that fails. An empty list passes every check.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ProjectAutomata
{
    public static class StorageHelper
    {
        /// <summary>
        /// If any entry is short, nothing is pulled and the result is false. The per-entry Pull
        /// return values are not checked afterwards.
        /// </summary>
        public static bool Pull(this IProductStorage storage, ProductList products, IActor deliverer = null)
        {
            if (!ContainsAll(storage, products))
            {
                return false;
            }

            foreach (var entry in products)
            {
                storage.Pull(entry.definition, entry.amount, deliverer);
            }

            return true;
        }

        /// <summary>
        /// With checkIfAllCanBePut false, each entry is put as far as it fits and the method still
        /// returns true.
        /// </summary>
        public static bool Put(this IProductStorage storage, ProductList products, IActor deliverer = null,
            bool checkIfAllCanBePut = true)
        {
            if (checkIfAllCanBePut && !storage.CanStore(products))
            {
                return false;
            }

            foreach (var entry in products)
            {
                storage.Put(entry.definition, entry.amount, deliverer);
            }

            return true;
        }

        /// <summary>
        /// Each entry is compared with FreeSpace for its own product on its own.
        /// </summary>
        public static bool CanStore(this IProductStorage storage, ProductList products)
        {
            foreach (var entry in products)
            {
                if (storage.FreeSpace(entry.definition) < entry.amount)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks each entry on its own with CanReserve and uses no reserver.
        /// </summary>
        public static bool CanReserveAll(this IProductStorage storage, ProductList products,
            StorageReservationType reservationType)
        {
            foreach (var entry in products)
            {
                if (!storage.CanReserve(entry.definition, entry.amount, reservationType))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// ignoreReservations is passed as the second argument of the storage's Count. Example: a
        /// list of 3 A and 2 B against a storage holding 3 A and 1 B returns false at B.
        /// </summary>
        public static bool ContainsAll(this IProductStorage storage, ProductList products, bool ignoreReservations = true)
        {
            for (var i = 0; i < products.entries.Count; i++)
            {
                if (storage.Count(products.entries[i].definition, ignoreReservations) < products.entries[i].amount)
                {
                    return false;
                }
            }
            
            return true;
        }
    }
}
