/*
 * Gives an actor its money behaviour. Balances live in MoneyManager, while this agent can keep a
 * history of its bills in time trees keyed by category, recipient and originator, with each date
 * pinned to the first day of its month. For saving, the bills are flattened into a list, and after
 * loading they are registered again. Once the world is ready, it adds the starting balance on new
 * games and subscribes to year-end pruning and actor deregistration. Queries merge all trees into
 * a pooled list and sum the amounts.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class MoneyAgent : ActorComponent, IMoneyAgent, ILateWorldReadyListener
    {
        /// <summary>
        /// The infiniteMoney property also reports true when the scenario grants infinite money,
        /// whatever this flag holds.
        /// </summary>
        [SavegameSerialized, SerializeField, FormerlySerializedAs("infiniteMoney")]
        private bool _infiniteMoney = false;
        /// <summary>
        /// Added to the raw balance only on a new game, in OnLateWorldBecameReady; it is not saved.
        /// </summary>
        [SerializeField, FormerlySerializedAs("startingBalance")]
        private double _startingBalance = 0;
        /// <summary>
        /// When false, HandleBill discards every bill, so all history queries come back empty or 0.
        /// </summary>
        [SerializeField, FormerlySerializedAs("keepsHistoricalData")]
        private bool _keepsHistoricalData = false;

        // Normally, money agents cannot go into negative money balances, except the ones marked here
        public bool canGoNegative = false;
        
        /// <summary>
        /// Sets how far back ClearOldData keeps bills, as the first argument of the GamePeriod
        /// taken off today.
        /// </summary>
        public int historicalDataRange = 3;
        /// <summary>
        /// One time tree per key from GetMoneyBillTileTreeKey; rebuilt from _savegameBills on load.
        /// </summary>
        private Dictionary<int, MoneyBillTimeTree> _bills = new Dictionary<int, MoneyBillTimeTree>();
        
        /// <summary>
        /// Holds data only between a save or load step and AfterSavegameLoad, which sets it to
        /// null.
        /// </summary>
        [SavegameSerialized]
        protected List<MoneyBill> _savegameBills;
        private int _instanceID;

        public void ClearOldData()
        {
            // Everything from the earliest date up to this cut-off is pruned from every tree.
            GameDate currentGD = TimeManager.instance.today - new GamePeriod(historicalDataRange, 0, 0);

            foreach (MoneyBillTimeTree tree in _bills.Values)
            {
                tree.RemoveRange(GameDate.MIN_DATE, currentGD);
            }
        }

        public void OnSavegameSerialize()
        {
            // Replaces any list from an earlier save with the stored values of all trees.
            _savegameBills = new List<MoneyBill>();

            foreach (var tree in _bills.Values)
            {
                foreach (var kvp in tree)
                {
                    _savegameBills.Add(kvp.Value);
                }
            }
        }

        public void AfterSavegameLoad()
        {
            // Each bill is registered on its own, so one that throws (e.g. a null recipient or
            // originator after loading) is logged and skipped while the rest still load.
            foreach (var bill in _savegameBills)
            {
                try
                {
                    RegisterBill(bill);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Exception thrown while loading money agent of {actor}:");
                    Debug.LogException(e);
                }
            }
            
            _savegameBills = null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void RegisterBill(MoneyBill bill)
        {
            // E.g. a bill dated day 14 of month 3 is stored at day 1 of month 3, so all bills of
            // one month and key share one time key.
            int idx = GetMoneyBillTileTreeKey(bill);
            GameDate d = new GameDate(bill.date.Year, bill.date.Month, 1);
            // GetSafe has no fallback, so the tree for a new key is expected to be created on
            // first use.
            _bills.GetSafe(idx).Add(d, bill);
        }

        private void OnDestroy()
        {
            // The managers may already be gone when this agent is destroyed, hence the null checks
            // before unsubscribing.
            if (TimeManager.instance != null)
            {
                TimeManager.instance.onYearEnd -= OnYearEnd;
            }

            if (ActorManager.instance != null)
            {
                ActorManager.instance.actorDeregistered -= OnAnyActorDeregistered;
            }
        }

        private void OnYearEnd(GameDate gd)
        {
            ClearOldData();
        }

        private void OnAnyActorDeregistered(IActor deregisteredActor)
        {
            // Both directions are removed for every category, because swapping recipient and
            // originator gives a different key.
            foreach (MoneyBillCategory category in GameData.instance.GetAssetsRO(typeof(MoneyBillCategory)))
            {
                int idx1 = GetMoneyBillTileTreeKey(category, actor.id, deregisteredActor.id);
                _bills.Remove(idx1);

                int idx2 = GetMoneyBillTileTreeKey(category, deregisteredActor.id, actor.id);
                _bills.Remove(idx2);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetMoneyBillTileTreeKey(MoneyBill bill)
        {
            return GetMoneyBillTileTreeKey(bill.category, bill.recipient.actor.id, bill.originator.actor.id);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetMoneyBillTileTreeKey(MoneyBillCategory category, int recipientId, int originatorId)
        {
            // Combines the category instance ID, recipient id and originator id in that order, so
            // the key depends on direction as well as on the participants.
            return (((((((17 * 13) + category.GetInstanceID()) * 13) + recipientId) * 13) + originatorId));
        }

        public override void OnActorAwake(IActor actor)
        {
            base.OnActorAwake(actor);
            // Registers with a zero balance if the agent is unknown; the starting balance comes
            // later.
            MoneyManager.instance.RegisterAgent(this);
        }

        // Guaranteed to be run after all actors and AfterSavegameLoad have been executed in the savegame loading process.
        public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
        {
            if (!isLoadedFromSavegame)
            {
                // The saved _infiniteMoney might be false because the saved companies were saved by version 0.4.5.1C or below
                // Just to make sure, we give the agent infinite money only if the game difficulty says that
                // This way, we can circumvent issues with old saved companies.
                _infiniteMoney |= GameParametersManager.instance.difficulty.infiniteMoney;

                // Adds to the raw balance already registered rather than overwriting it, so money
                // moved before this point is kept.
                double balance = MoneyManager.instance.GetRawBalance(this);
                balance += startingBalance;
                MoneyManager.instance.SetRawBalance(this, balance);
            }
            
            // We only need 1 degree of precision, that's why we listen to yearly events.
            TimeManager.instance.onYearEnd += OnYearEnd;
            
            ActorManager.instance.actorDeregistered += OnAnyActorDeregistered;
        }

        public bool infiniteMoney
        {
            // Setting false only clears the saved flag; a scenario grant still makes this true.
            get => _infiniteMoney || ScenarioManager.instance.HasInfiniteMoney(this);
            set => _infiniteMoney = value;
        }

        public double startingBalance
        {
            get => _startingBalance;
            set => _startingBalance = value;
        }

        public bool keepsHistoricalData => _keepsHistoricalData;

        public void HandleBill(MoneyBill bill)
        {
            if (!keepsHistoricalData)
                return;

            RegisterBill(bill);
        }

        public bool CanPay(double amount)
        {
            // Agents allowed to go negative can pay any amount.
            return canGoNegative || CanPayWithoutGoingNegative(amount);
        }

        public bool CanPayWithoutGoingNegative(double amount)
        {
            // The infinite-money check comes first, so the balance is only read for agents without
            // infinite money.
            return infiniteMoney || MoneyManager.instance.GetBalance(this) >= amount;
        }

        public List<MoneyBill> GetBills(GameDate fromDate, GameDate toDate, MoneyAgentGetBillsOptions options = MoneyAgentGetBillsOptions.SORTED, List<MoneyBill> preAlloc = null)
        {
            // A pooled list is taken when none is given; callers should return it to ListPool, as
            // the sum methods do.
            ListPool<MoneyBill>.GetIfNull(ref preAlloc);

            foreach (var kvp in _bills)
            {
                kvp.Value.GetInRange(fromDate, toDate, preAlloc);
            }

            if ((options & MoneyAgentGetBillsOptions.SORTED) != 0)
            {
                preAlloc.Sort((x, y) => x.date.CompareTo(y.date));
            }

            return preAlloc;
        }

        public double GetExpenses(GameDate fromDate, GameDate toDate, MoneyBillCategory category = null)
        {
            double sum = 0;
            bool categoryEmpty = category == null;
            List<MoneyBill> billsInRange = GetBills(fromDate, toDate, MoneyAgentGetBillsOptions.UNSORTED);

            foreach (MoneyBill bill in billsInRange)
            {
                // A bill naming this agent as recipient counts as money it paid out, with the same
                // sign as in GetProfit.
                if (bill.recipient == this && (categoryEmpty || bill.category == category))
                {
                    sum += bill.amount;
                }
            }

            ListPool<MoneyBill>.Return(billsInRange);

            return sum;
        }

        public double GetIncome(GameDate fromDate, GameDate toDate, MoneyBillCategory category = null)
        {
            double sum = 0;
            bool categoryEmpty = category == null;
            List<MoneyBill> billsInRange = GetBills(fromDate, toDate, MoneyAgentGetBillsOptions.UNSORTED);

            foreach (MoneyBill bill in billsInRange)
            {
                // Any stored bill that does not name this agent as recipient counts as income.
                if (bill.recipient != this && (categoryEmpty || bill.category == category))
                {
                    sum += bill.amount;
                }
            }

            ListPool<MoneyBill>.Return(billsInRange);

            return sum;
        }

        public double GetProfit(GameDate fromDate, GameDate toDate)
        {
            List<MoneyBill> billsInRange = GetBills(fromDate, toDate, MoneyAgentGetBillsOptions.UNSORTED);
            double sum = 0;

            // E.g. bills of 100 with this agent as recipient and 250 otherwise give 250 - 100 =
            // 150.
            foreach (MoneyBill bill in billsInRange)
            {
                // This money agent lost money
                if (bill.recipient == this)
                {
                    sum -= bill.amount;
                }
                // This money agent made money
                else
                {
                    sum += bill.amount;
                }
            }

            ListPool<MoneyBill>.Return(billsInRange);

            return sum;
        }

        public int GetAgentInstanceID()
        {
            // Zero marks the ID as not read yet.
            if (_instanceID == 0)
            {
                _instanceID = GetInstanceID();
            }

            return _instanceID;
        }
    }
}
