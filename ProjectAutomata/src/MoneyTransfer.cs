/*
 * Records a dated money transfer between a sender and a receiver and saves it in binary through
 * the actors' GUIDs. Its layout differs from MoneyBill. It writes the amount, then the receiver
 * and sender GUIDs at 16 bytes each, then year, month and day. Deserialize reads them back in that
 * same order.
 */
using System;
using System.IO;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable, SavegameSpecialSerialized]
    public class MoneyTransfer : ISavegameSerializable
    {
        [SavegameSerialized]
        public double amount;

        /// <summary>
        /// The agent that received the money
        /// </summary>
        [SavegameSerialized]
        public IMoneyAgent reciever;

        /// <summary>
        /// The agent that payed the money
        /// </summary>
        [SavegameSerialized]
        public IMoneyAgent sender;

        [SavegameSerialized]
        public GameDate date;

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(amount);
            writer.Write(GuidMapper.instance.GetGUIDForObject(reciever.actor).ToByteArray());
            writer.Write(GuidMapper.instance.GetGUIDForObject(sender.actor).ToByteArray());
            writer.Write(date.Year);
            writer.Write(date.Month);
            writer.Write(date.Day);
        }

        public void Deserialize(BinaryReader reader)
        {
            amount = reader.ReadDouble();

            // The first GUID written is the receiver's, so recipientGuid feeds reciever and
            // originatorGuid feeds sender.
            Guid recipientGuid = new Guid(reader.ReadBytes(16));
            Guid originatorGuid = new Guid(reader.ReadBytes(16));

            IActor recipientActor = GuidMapper.instance.GetObjectByGuid<IActor>(recipientGuid);
            IActor originatorActor = GuidMapper.instance.GetObjectByGuid<IActor>(originatorGuid);

            reciever = recipientActor.Get<IMoneyAgent>();
            sender = originatorActor.Get<IMoneyAgent>();

            // The date fields are read last, matching Serialize, which writes them after both
            // GUIDs.
            date = new GameDate(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
        }
    }
}
