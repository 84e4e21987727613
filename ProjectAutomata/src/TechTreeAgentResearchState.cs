using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ProjectAutomata {
    ///<summary> Holds and manages the research state of a <see cref="TechTreeAgent" />. </summary>
    [SavegameSpecialSerialized]
    public class TechTreeAgentResearchState {
        
        ///<summary> Special <see cref="SavegameDictionary{TKey,TValue}" /> for research progress. </summary>
        [SavegameSpecialSerialized]
        public class ResearchProgress : SavegameDictionary<TechTreeUnlock, float> {
            
            /// <summary>
            /// The key is stored by asset name, so renaming a TechTreeUnlock asset drops its saved
            /// progress on load.
            /// </summary>
            protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<TechTreeUnlock, float> kvp) {
                writer.Write(kvp.Key.name);
                writer.Write(kvp.Value);
            }

            /// <summary>
            /// The value is read even when the key lookup fails, so the stream stays aligned for
            /// the next entry; returning false then skips the entry.
            /// </summary>
            protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<TechTreeUnlock, float> kvp) {
                GameData.instance.TryGetAsset<TechTreeUnlock>(reader, out var key);
                var value = reader.ReadSingle();
                kvp = new KeyValuePair<TechTreeUnlock, float>(key, value);
                return key != null;
            }
        }

        private TechTreeAgent _agent;

        /// <summary>
        /// Copied into _unlockPoints only on a fresh game, so changing it does not affect loaded
        /// savegames.
        /// </summary>
        [SerializeField] private int _freeUnlocks = 3;
        [SerializeField] private int _maxTierUnlockableWithPoints = 1;

        [SavegameSerialized] private int _unlockPoints;

        [SavegameSerialized] private readonly ResearchQueue _queue = new ResearchQueue();

        [SavegameSerialized] private readonly ResearchExpensesHandler _expenses = new ResearchExpensesHandler();

        [SavegameSerialized] private int _efficiencyIndex = 2;

        /// <summary>
        /// Fraction of the active unlock's research gained since the last day end; it is folded
        /// into _researchProgress by AdvanceResearch.
        /// </summary>
        private float _dailyProgress;
        /// <summary>
        /// Highest daily cost seen during the current day, so a speed change late in the day still
        /// bills the day at its most expensive rate.
        /// </summary>
        private float _costToday;
        
        [SavegameSerialized] private ResearchProgress _researchProgress = new ResearchProgress();

        #region Accessors

        public event Action onQueueChangeEvent;

        ///<summary> How many unlocks are available as free at the start of the game. </summary>
        public int freeUnlocks {
            get => _freeUnlocks;
            set => _freeUnlocks = value;
        }

        /// <summary> The complete research queue. </summary>
        public List<TechTreeUnlock> queue => _queue.unlocks;

        /// <summary> The currently active research. </summary>
        public TechTreeUnlock activeUnlock => _queue.activeUnlock;

        /// <summary> The amount of time remaining to finish the current research. In gameDays. </summary>
        public float remainingTime => activeUnlock ? (1f - GetResearchProgress(activeUnlock)) * GetResearchTime(activeUnlock) : 0f;

        /// <summary> The cost required to research the currently active unlock. <see cref="Currency" />. </summary>
        public float currentResearchCost => _expenses.currentResearchCost;

        /// <summary> The remaining cost required to finish researching the currently active unlock. <see cref="Currency" />. </summary>
        public float remainingCost => activeUnlock && !Mathf.Approximately(efficiency, 0f) ? GetResearchDailyCost(activeUnlock) * remainingTime : 0f;

        /// <summary> The current unlock points of the agent. </summary>
        public int unlockPoints => _unlockPoints;

        /// <summary> The current research efficiency index. </summary>
        public int efficiencyIndex { get => _efficiencyIndex; set => _efficiencyIndex = value; }
        
        /// <summary> The current research efficiency as set by the agent. Range: [0..*]. Where 0 means no research and 1 means standard research. </summary>
        public float efficiency => config.GetEfficiency(_efficiencyIndex);

        /// <summary> How much of the research for the currently active unlock has been completed. Note the value is snapped to daily ticks and not smooth. </summary>
        public float researchProgress => activeUnlock ? GetResearchProgress(activeUnlock) : 0f;

        /// <summary> How much of the research for the currently active unlock has been completed. Unlike <see cref="researchProgress" /> this is a smooth transition. </summary>
        public float smoothResearchProgress => activeUnlock ? researchProgress + _dailyProgress : 0f;

        /// <summary>
        /// Current speed modifier of the agent. Takes multiplicatively with standard research rate of 1.
        /// Range: [0..*]. Where 0.2 means 120% research rate and -0.2 80% research rate.
        /// </summary>
        public float speedModifier { get; set; }

        private TechTreeManagerConfig config => ManagerBehaviour<TechTreeManager>.instance.config;
        private IPlayer player => _agent?.actor as IPlayer;
        private bool hqBuilt => player?.hqBuilt ?? false;

        #endregion

        ///<summary> Initializes the agent research state. </summary>
        public void Initialize(TechTreeAgent agent, bool loadedFromSavegame) {
            if (!agent) throw new ArgumentNullException(nameof(agent));
            _agent = agent;
            // A loaded game keeps its saved point balance instead of being refilled.
            if (!loadedFromSavegame) _unlockPoints = _freeUnlocks;
            _queue.activeUnlockChanged += OnActiveUnlockChanged;
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }

        /// <summary>
        /// Progress is committed before paying, so a research that completes today is still billed
        /// for today.
        /// </summary>
        private void OnDayEnd(GameDate gd) {
            AdvanceResearch();
            PayResearchCost();
        }

        private void PayResearchCost() {
            // Nothing is billed on days with no active research or with research stopped.
            if (Mathf.Approximately(_costToday, 0f)) return;
            _expenses.PayDailyCost(_agent.actor.money, config, _costToday);
            _costToday = 0f;
        }

        /// <summary> Attemps to spend <paramref name="amount" /> of unlock points. Depending on <paramref name="allOrNothing" /> this will be decided. If set to <code>true</code>, the action will not be performed if the agent does not have sufficient points, otherwise it will set them to 0. </summary>
        /// <param name="amount"> The amount of points to spend. </param>
        /// <param name="allOrNothing"> <code>true</code> if the action should be aborted the agent has insufficient points. <code>false</code> otherwise. </param>
        /// <returns> <code>true</code> if <paramref name="amount" /> of unlock points were spent. </returns>
        public bool SpendUnlockPoints(int amount, bool allOrNothing = true) {
            // Computed before the deduction, so with allOrNothing false the result still tells
            // whether the full amount was available; the balance is clamped at 0.
            var amountSpent = _unlockPoints >= amount;
            if (allOrNothing && _unlockPoints < amount) return amountSpent;
            _unlockPoints = Mathf.Max(_unlockPoints - amount, 0);
            return amountSpent;
        }

        /// <summary> Sets the efficiency to the given <paramref name="efficiencyIndex" />. If not stopped this means faster research but higher costs. </summary>
        /// <param name="efficiencyIndex"> Index of efficiency. Range: [0..5]. Where 0 is highest and 5 lowest. </param>
        /// <returns> The new efficiency value. </returns>
        public float SetEfficiency(int efficiencyIndex) {
            _efficiencyIndex = efficiencyIndex;
            return efficiency;
        }

        ///<summary> Returns if the efficiency index is available for this agent. </summary>
        public bool CanSetEfficiencyIndex(int efficiencyIndex) {
            var unlock = config.GetEfficiencyUnlock(efficiencyIndex);
            // An index with no required unlock is always available.
            return !unlock || _agent.IsUnlocked(unlock);
        }

        /// <summary> Determines if the <paramref name="unlock" /> can be researched (e.g. as proper unlock, not teaser,...). </summary>
        /// <returns> <code>true</code> if <paramref name="unlock" /> can be researched. </returns>
        public bool CanResearchUnlock(TechTreeUnlock unlock) {
            if (!unlock) throw new ArgumentNullException(nameof(unlock));
            return !unlock.isTeaser && !_agent.LockedByDemoMode(unlock) && !_agent.IsUnlocked(unlock) && !IsEnqueuedForResearch(unlock);
        }

        /// <summary> Determines if the <paramref name="unlock" /> can be unlocked via unlock points. Ignores if sufficient points and tier check. </summary>
        /// <param name="unlock"> The unlock in question. </param>
        /// <returns> <code>true</code> if the given unlock may be unlocked via unlock points. </returns>
        public bool CanUnlockWithPoints(TechTreeUnlock unlock) {
            // The whole missing dependency chain must fit in the point balance and no link may
            // exceed the point tier; an empty chain (already unlocked or queued) is rejected.
            if (unlock.isTeaser) return false;
            var chain = ListPool<TechTreeUnlock>.Get();
            GetUnlockChain(unlock, chain);
            // With an empty chain this stays int.MinValue, which passes the tier check; the
            // chain.Count > 0 test is what rejects that case.
            var highestTier = int.MinValue;
            foreach (var q in chain) highestTier = Mathf.Max(highestTier, q.tier);
            var canBeUnlockedWithPoints = IsTierUnlockableWithPoints(highestTier) && chain.Count > 0 && chain.Count <= unlockPoints;
            ListPool<TechTreeUnlock>.Return(chain);
            return canBeUnlockedWithPoints;
        }

        ///<summary> Starts research on given unlock. </summary>
        ///<exception cref="ArgumentNullException"> null passed for <paramref name="unlock" /> argument. </exception>
        public void ResearchUnlock(TechTreeUnlock unlock) {
            if (!unlock) throw new ArgumentNullException(nameof(unlock));
            if (!CanResearchUnlock(unlock)) {
                Debug.LogError($"Attempted to research unlock '{unlock.unlockName}' that can't be researched.");
                return;
            }

            // The chain is ordered dependencies first, so each item is unlocked or queued after
            // its prerequisites.
            var chain = ListPool<TechTreeUnlock>.Get();
            GetUnlockChain(unlock, chain);
            bool soundPlayedOnceGuard = false;
            for (int index = 0; index < chain.Count; index++) {
                var q = chain[index];
                if (ManagerBehaviour<ScenarioManager>.instance.CanUnlockForFree()) {
                    _agent.Unlock(q);
                    PlayUnlockSound(q, ref soundPlayedOnceGuard);
                } else if (IsTierUnlockableWithPoints(q.tier) && unlockPoints > 0) {
                    if (_agent.actor == Player.activeActor) {
                        PlayUnlockSound(q, ref soundPlayedOnceGuard);
                        ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new LocalPlayerResearchStartEvent(unlock, true));
                    }
                    _agent.UnlockSpendingPoints(q);
                } else {
                    // Stops the rest of the chain once the queue is full; later items depend on
                    // the skipped one, so they are not queued either.
                    if (_queue.count - 1 >= config.maxEnqueuedUnlocks) break;
                    _queue.Add(q);
                    onQueueChangeEvent?.Invoke();
                    if (_agent.actor == Player.activeActor) ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new LocalPlayerResearchStartEvent(unlock, false));
                }
            }

            // The start sound plays only if no unlock sound played for this chain.
            if (_agent.actor == Player.activeActor && !soundPlayedOnceGuard && chain.Count > 0) ManagerBehaviour<AudioManager>.instance.PlayeTechTreeStartResearchClip();
            ListPool<TechTreeUnlock>.Return(chain);
        }

        private static bool PlayUnlockSound(TechTreeUnlock unlock, ref bool soundPlayedOnce) {
            if (!soundPlayedOnce) {
                ManagerBehaviour<AudioManager>.instance.PlayTechTreeUnlockClip(unlock);
                soundPlayedOnce = true;
            }
            return soundPlayedOnce;
        }

        /// <summary> Cancels research of the given <paramref name="unlock" />. </summary>
        /// <param name="unlock"> The unlock. </param>
        public void CancelResearch(TechTreeUnlock unlock) {
            if (activeUnlock == unlock) {
                _dailyProgress = 0f;
                // Refunds in full, to this agent's actor, whose money paid the daily costs.
                _expenses.RefundCurrentResearchExpenses(1f, _agent.actor.money, config);
            }
            _queue.Remove(unlock, true);
            onQueueChangeEvent?.Invoke();
        }

        /// <summary> Wether the <paramref name="unlock" /> has any progress made. </summary>
        /// <param name="unlock"> The unlock. </param>
        public bool HasResearchProgress(TechTreeUnlock unlock) {
            return unlock && _researchProgress.ContainsKey(unlock);
        }

        /// <summary> Gets the research progress for given <paramref name="unlock" />. </summary>
        /// <param name="unlock"> The unlock. </param>
        /// <returns> The research progress of <see cref="unlock" /> as a value from 0 (not done) to 1 (done). </returns>
        public float GetResearchProgress(TechTreeUnlock unlock) {
            return unlock && _researchProgress.TryGetValue(unlock, out var progress) ? progress : 0f;
        }

        public bool IsEnqueuedForResearch(TechTreeUnlock unlock) {
            return _queue.Contains(unlock);
        }

        /// <summary> Gets the research time for the given <paramref name="unlock" />. The time includes the unlock modifier and agent speed modifier. </summary>
        /// <param name="unlock"> The unlock. </param>
        /// <returns> The research time for the unlock. In game days. </returns>
        public float GetResearchTime(TechTreeUnlock unlock) {
            // Zero efficiency means research is stopped, so the time is infinite rather than a
            // division by zero in the formula.
            if (Mathf.Approximately(efficiency, 0f)) return Mathf.Infinity;
            var args = new TechTreeUnlockFormulaArguments(unlock, efficiency);
            var multiplier = (1f + speedModifier) * _agent.actor.modifiers.GetResearchSpeedModifier();
            return (float)unlock.researchTime.Evaluate(args) / multiplier;
        }

        /// <summary> Gets the daily research cost requied for <paramref name="unlock" />.</summary>
        /// <param name="unlock"> The unlock. </param>
        /// <returns> The research cost for given unlock, per day. <see cref="Currency" />. </returns>
        public float GetResearchDailyCost(TechTreeUnlock unlock) {
            if (!unlock || Mathf.Approximately(efficiency, 0f)) return 0f;
            var args = new TechTreeUnlockFormulaArguments(unlock, efficiency);
            return (float)unlock.researchCost.Evaluate(args);
        }

        /// <summary> Gets the research cost for <paramref name="unlock" />. The cost includes the unlock modifier and agent speed modifier. </summary>
        /// <param name="unlock"> The unlock. </param>
        /// <returns> The research cost for the given unlock. <see cref="Currency" />. </returns>
        public float GetResearchCost(TechTreeUnlock unlock) {
            // Evaluated at standard efficiency 1 and without the actor's research speed modifier,
            // so it is a reference cost, not what the current setting will charge.
            var args = new TechTreeUnlockFormulaArguments(unlock, 1f);
            var cost = unlock.researchCost.Evaluate(args);
            var duration = unlock.researchTime.Evaluate(args) / (1f + speedModifier);
            return (float)(cost * duration);
        }
        

        ///<summary> Called from game tick. Updates the research states. </summary>
        public void Tick() {
            // Nothing progresses or is billed before the HQ exists.
            if (!hqBuilt || activeUnlock == null) return;
            // Real seconds for the whole research; e.g. 60 seconds per day and 5 days gives 300,
            // so each second adds 1/300 progress.
            var neededDays = ManagerBehaviour<TimeManager>.instance.secondsPerDay * GetResearchTime(activeUnlock);
            _dailyProgress += Time.deltaTime / neededDays;
            _costToday = Mathf.Max(_costToday, GetResearchDailyCost(activeUnlock));
            var smoothProgress = GetResearchProgress(activeUnlock) + _dailyProgress;

            // Completes mid-day as soon as the smooth progress reaches 1 rather than waiting for
            // the day end.
            if (Mathf.Approximately(smoothProgress, 1f) || smoothProgress > 1f) AdvanceResearch();
        }

        ///<summary> Returns if unlocks for given tier are unlockable with unlock points. </summary>
        private bool IsTierUnlockableWithPoints(int tier) {
            return tier <= _maxTierUnlockableWithPoints;
        }

        ///<summary> Returns the minimum unlock chain required to unlock given <paramref name="unlock" />. </summary>
        public void GetUnlockChain(TechTreeUnlock unlock, List<TechTreeUnlock> chain) {
            // Already unlocked, queued or demo-locked unlocks end the recursion, so shared
            // dependencies are added only once per call path through them.
            if (_agent.LockedByDemoMode(unlock) || _agent.IsUnlocked(unlock) || IsEnqueuedForResearch(unlock)) return;
            foreach (var dependency in unlock.requiredUnlocks) GetUnlockChain(dependency, chain);
            chain.Add(unlock);
        }

        private void AdvanceResearch() {
            if (!hqBuilt || activeUnlock == null) return;
            // Clamped so overshoot from a long frame or an infinite push never stores more than 1.
            var progress = Mathf.Min(GetResearchProgress(activeUnlock) + _dailyProgress, 1f);
            _researchProgress[activeUnlock] = progress;
            _dailyProgress = 0f;
            if (Mathf.Approximately(progress, 1f)) CompleteResearch();
        }

        private void CompleteResearch() {
            if (_agent.actor == Player.activeActor) {
                ManagerBehaviour<AudioManager>.instance.PlayTechTreeUnlockClip(activeUnlock);
                ManagerBehaviour<NotificationManager>.instance.AddNotification(config.researchCompletedNotification, null, activeUnlock);
                if (CachedManagerBehaviour<AnalyticsManager>.instance) CachedManagerBehaviour<AnalyticsManager>.instance.ResearchUnlocked(activeUnlock);
            }
            // Resets cost before Unlock and Pop so the next active unlock starts with no carried
            // expenses.
            _expenses.ResetCurrentResearchCost();
            _agent.Unlock(activeUnlock);
            _researchProgress.Remove(activeUnlock);
            _queue.Pop(false);
            onQueueChangeEvent?.Invoke();
        }

        private void OnActiveUnlockChanged(TechTreeUnlock unlock) {
            _expenses.ResetCurrentResearchCost();
            if (!unlock) return;
            // Keeps any earlier partial progress when a cancelled or reordered unlock becomes
            // active again.
            if (!_researchProgress.ContainsKey(unlock)) _researchProgress[unlock] = 0f;
        }

        /// <summary> Moves a <paramref name="toMove" /> unlock in front of a <paramref name="target" />. Requirements need to be checked before move. </summary>
        /// <param name="toMove"> Unlock to move. </param>
        /// <param name="target"> Target unlock. Can not move in front of the active unlock. </param>
        public void MoveInFrontOf(TechTreeUnlock toMove, TechTreeUnlock target) {
            if (!target || !toMove) return;
            var targetIndex = queue.IndexOf(target);
            // Refuses the move if any of toMove's prerequisites would end up behind it.
            for (var i = targetIndex; i < queue.Count; i++) if (toMove.requiredUnlocks.ArrayContains(queue[i])) return; //predecessor
            // Refuses the move if an unlock at or before the target needs toMove, which would then
            // come after it.
            for (var i = 0; i <= targetIndex; i++) if (queue[i].requiredUnlocks.ArrayContains(toMove)) return; //successor
            queue.Remove(toMove);
            queue.Insert(queue.IndexOf(target), toMove);
            onQueueChangeEvent?.Invoke();
        }

        /// <summary> Completes research of a given <paramref name="unlock" />. Exploit or tutorial related. </summary>
        public void CompleteResearch(TechTreeUnlock unlock) {
            if (unlock == activeUnlock) {
                // Infinity is clamped to 1 in AdvanceResearch, forcing immediate completion.
                _dailyProgress = Mathf.Infinity;
                AdvanceResearch();
            } else {
                _agent.Unlock(unlock);
                _queue.Remove(unlock, false);
            }
        }
    }
}
