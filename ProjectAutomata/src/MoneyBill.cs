/*
 * Records one money movement between two agents with amount, category and game date, and gives it
 * a binary savegame form. Create stamps today's date and rejects a null category. Clone gives a
 * separate object, so adding to one copy's amount leaves the other unchanged. Serialize and
 * Deserialize must keep the same field order: amount, year, month, day, category name, then the
 * recipient and originator actor GUIDs at 16 bytes each.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable, SavegameSpecialSerialized]
    public class MoneyBill : ISavegameSerializable
    {
        [SavegameSerialized]
        public double amount;

        /// <summary>
        /// The category of the bill (or why the agent recieved/payed the money)
        /// </summary>
        [SavegameSerialized]
        public MoneyBillCategory category;

        /// <summary>
        /// MoneyAgent counts bills where it is the recipient as expenses and all other bills as
        /// income.
        /// </summary>
        [SavegameSerialized]
        public IMoneyAgent recipient;

        [SavegameSerialized]
        public IMoneyAgent originator;

        [SavegameSerialized]
        public GameDate date;

        public static MoneyBill Create(IMoneyAgent originator, IMoneyAgent recipient, double amount, MoneyBillCategory category)
        {
            if (category == null)
            {
                // Thrown before the bill is built, since the category is later used for grouping
                // and is saved by name.
                throw new ArgumentNullException("Money bill category cannot be null!");
            }

            return new MoneyBill()
            {
                amount = amount,
                category = category,
                date = TimeManager.instance.today,
                originator = originator,
                recipient = recipient
            };
        }

        /// <summary>
        /// Only the bill object is new; category and agents stay shared references.
        /// </summary>
        public MoneyBill Clone()
        {
            return new MoneyBill()
            {
                amount = amount,
                category = category,
                date = date,
                originator = originator,
                recipient = recipient
            };
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Money Bill (");
            sb.Append(amount);
            sb.Append(",");
            sb.Append(category);
            sb.Append(",");
            sb.Append(recipient);
            sb.Append(",");
            sb.Append(originator);
            sb.Append(",");
            sb.Append(date.ToString());
            sb.Append(")");

            return sb.ToString();
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(amount);
            writer.Write(date.Year);
            writer.Write(date.Month);
            writer.Write(date.Day);
            writer.Write(category.name);
            // Agents are saved through their actor's GUID, so they can be looked up again after
            // loading.
            writer.Write(GuidMapper.instance.GetGUIDForObject(recipient.actor).ToByteArray());
            writer.Write(GuidMapper.instance.GetGUIDForObject(originator.actor).ToByteArray());
        }

        public void Deserialize(BinaryReader reader)
        {
            amount = reader.ReadDouble();
            date = new GameDate(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            // The category is found again by asset name, so a loaded bill points at whichever
            // asset now has the saved name.
            category = GameData.instance.GetAsset<MoneyBillCategory>(reader.ReadString());

            Guid recipientGuid = new Guid(reader.ReadBytes(16));
            Guid originatorGuid = new Guid(reader.ReadBytes(16));

            IActor recipientActor = GuidMapper.instance.GetObjectByGuid<IActor>(recipientGuid);
            IActor originatorActor = GuidMapper.instance.GetObjectByGuid<IActor>(originatorGuid);

            // An actor that cannot be found leaves the agent null instead of throwing here.
            recipient = recipientActor != null ? recipientActor.Get<IMoneyAgent>() : null;
            originator = originatorActor != null ? originatorActor.Get<IMoneyAgent>() : null;
        }
    }
}
