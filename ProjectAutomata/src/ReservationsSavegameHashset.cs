/*
 * Saves a set of storage reservation handles as their 64-bit ids only. On load it rebuilds each
 * handle from its id alone, with no cached reservation; the reservation is then looked up later
 * through the reservation manager.
 */
using System.IO;

namespace ProjectAutomata
{
    public class ReservationsSavegameHashset : SavegameHashSet<StorageReservationHandle>
    {
        public override bool DeserializeElement(BinaryReader reader, out StorageReservationHandle reservationHandle)
        {
            // The read order mirrors SerializeElement: a single UInt64 id per element.
            reservationHandle = new StorageReservationHandle(reader.ReadUInt64());
            return true; //we don't check since they might have a different context
        }

        public override void SerializeElement(BinaryWriter writer, StorageReservationHandle element)
        {
            writer.Write(element.id);
        }
    }
}
