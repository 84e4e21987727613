using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class MoneyManager : ManagerBehaviour<MoneyManager>
    {
        [SerializeField]
        private Color _expenseColor = Color.red;

        [SerializeField]
        private Color _incomeColor = Color.green;

        [GameDataObjectProperty(typeof(MoneyBillCategory), null), FormerlySerializedAs("treeDemolishCategory")]
        public MoneyBillCategory buildingRefundCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory), null)]
        public MoneyBillCategory productTradeCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory), null)]
        public MoneyBillCategory buildingConstructionCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory), null)]
        public MoneyBillCategory cheatCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory), null)]
        public MoneyBillCategory buildingBuyoutCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory), null)]
        public MoneyBillCategory infrastructureConstructionCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory), null)]
        public MoneyBillCategory rentCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory), null)]
        public MoneyBillCategory upkeepCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory), null)]
        public MoneyBillCategory vehicleCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory), null)]
        public MoneyBillCategory vehicleUpkeepCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory), null)]
        public MoneyBillCategory transportRouteCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory), null)]
        public MoneyBillCategory permitPurchaseCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory), null)]
        public MoneyBillCategory terraformingCategory;
        [GameDataObjectProperty(typeof(MoneyBillCategory), null)]
        public MoneyBillCategory contracts;

        /// <summary>
        /// Dictionary of registered money agent balances
        /// </summary>
        [SavegameSerialized]
        private Balances _balances = new Balances();
        /// <summary>
        /// Agents are saved as their actor's GUID. An entry whose actor or money agent cannot be
        /// resolved on load is dropped.
        /// </summary>
        [SavegameSpecialSerialized]
        public class Balances : SavegameDictionary<IMoneyAgent, double>
        {
            protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<IMoneyAgent, double> kvp)
            {
                writer.Write(GuidMapper.instance.GetGUIDForObject(kvp.Key.actor).ToByteArray());
                writer.Write(kvp.Value);
            }

            protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<IMoneyAgent, double> kvp)
            {
                IActor actor;
                GuidMapper.instance.TryRead(reader, out actor);

                // The double is read even when the actor is missing, so the stream stays aligned
                // for the next entry.
                kvp = new KeyValuePair<IMoneyAgent, double>(actor != null ? actor.money : null, reader.ReadDouble());
                return kvp.Key != null;
            }
        }

        public Dictionary<IMoneyAgent, double> balances => _balances.dictionary;

        /// <summary>
        /// Registers the MoneyAgent, so the MoneyManager knows about the balance.
        /// Usually called on awake of the MoneyAgent, but there can be exceptions.
        /// </summary>
        public void RegisterAgent(IMoneyAgent agent, double startBalance = 0)
        {
            // Registering again never resets an existing balance.
            if (balances.ContainsKey(agent))
            {
                return;
            }

            balances.Add(agent, startBalance);
        }

        public bool HasAgent(IMoneyAgent agent)
        {
            return balances.ContainsKey(agent);
        }

        /// <summary>
        /// Transfers funds from sender to receiver
        /// </summary>
        public void Transfer(IMoneyAgent sender, IMoneyAgent receiver, double amount)
        {
            // Unknown agents are registered at 0 before the balances change, so the indexers
            // cannot throw. There is no bill, no infinite-money check and no check against going
            // negative.
            RegisterAgent(sender);
            RegisterAgent(receiver);
            balances[sender] -= amount;
            balances[receiver] += amount;
        }

        /// <summary>
        /// Returns the balance of the MoneyAgent. This can be
        /// weird for MoneyAgents that are registered with infinite money.
        /// </summary>
        public double GetBalance(IMoneyAgent agent)
        {
            RegisterAgent(agent);

            if (agent.infiniteMoney)
            {
                // Callers comparing against an amount always pass. Use GetRawBalance to get the
                // stored number.
                return double.PositiveInfinity;
            }

            return balances[agent];
        }

        public double GetRawBalance(IMoneyAgent agent)
        {
            RegisterAgent(agent);
            return balances[agent];
        }

        public void SetRawBalance(IMoneyAgent agent, double balance)
        {
            RegisterAgent(agent);
            balances[agent] = balance;
        }

        /// <summary>
        /// Easy way to send money, leaving bills for the two participants and notifying them.
        /// </summary>
        /// <param name="sender">The agent the sends the money</param>
        /// <param name="receiver">The agent that recieves the money</param>
        /// <param name="amount">Amount to transfer</param>
        /// <param name="billCategory">Category of the transfer (i.e. why it's being done)</param>
        /// <param name="popupPosition">Where to position the popup with the value. Leave it null to disable this popup.</param>
        /// <param name="popupDelay">Delay in seconds to show the popup  with the value. Ignored if <paramref name="popupPosition"/> is null.</param>
        public void EasyMoneySend(IMoneyAgent sender, IMoneyAgent receiver, double amount, MoneyBillCategory billCategory,
            Vector3? popupPosition = null, float popupDelay = 0)
        {
            // Create takes the originator first, so the bill's recipient field holds the sender
            // and its originator field holds the receiver. MoneyAgent's expense and income totals
            // depend on this swap.
            MoneyBill recipientBill = MoneyBill.Create(receiver, sender, amount, billCategory);
            // Shared by reference unless both keep history. If the two agents shared one object,
            // both time trees would add into the same amount.
            MoneyBill senderBill = recipientBill;

            if (receiver.keepsHistoricalData && sender.keepsHistoricalData)
            {
                senderBill = recipientBill.Clone();
            }

            if (!receiver.infiniteMoney || billCategory.infiniteMoneyHandleAnyway)
            {
                receiver.HandleBill(recipientBill);
                // Indexes balances directly, so both agents must already be registered or this
                // throws.
                balances[receiver] += amount;
            }

            if (!sender.infiniteMoney || billCategory.infiniteMoneyHandleAnyway)
            {
                sender.HandleBill(senderBill);
                // The sender is debited without a balance check, so callers check CanPay first.
                balances[sender] -= amount;
            }

            // The float cast with Approximately means amounts very near zero show no popup.
            if (!Mathf.Approximately((float)amount, 0) && popupPosition.HasValue)
            {
                MoneyPopup(sender, receiver, amount, popupPosition.Value, popupDelay);
            }
        }

        private void MoneyPopup(IMoneyAgent sender, IMoneyAgent receiver, double amount, Vector3 popupPosition, float popupDelay)
        {
            bool isSenderPlayer = sender.actor == Player.activeActor;
            bool isReceiverPlayer = receiver.actor == Player.activeActor;

            if (!isSenderPlayer && !isReceiverPlayer)
            {
                return;
            }

            // If the player is both sender and receiver, either option set to OFF hides the
            // popup.
            if (isReceiverPlayer && GameOptions.showIncomePopups == OnOffSetting.OFF)
            {
                return;
            }

            if (isSenderPlayer && GameOptions.showExpensePopups == OnOffSetting.OFF)
            {
                return;
            }

            string text = Currency.ToString(Math.Abs(amount));
            // A payment made by the player gets the expense colour, otherwise the income colour is
            // used.
            Color color = GetPopupColor(isSenderPlayer);

            TextPopupManager.instance.DisplayMessage(popupPosition, text, color, popupDelay);
        }

        private Color GetPopupColor(bool isExpense)
        {
            if (isExpense)
            {
                return _expenseColor;
            }

            return _incomeColor;
        }

        protected override void OnDestroy()
        {
            _balances.Clear();
            _balances = null;

            base.OnDestroy();
        }
    }
}
