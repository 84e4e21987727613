/*
 * Handles the local player's research. ResearchExpensesHandler keeps a saved running total of
 * research cost and, for each positive daily cost, sends that money from the paying agent to the
 * state's money agent. ResearchQueue is an ordered list of tech unlocks whose first element is the
 * active research. It raises activeUnlockChanged whenever the front changes. Removing an unlock
 * also removes every queued unlock that lists it as a requirement, recursively. The queue is saved
 * as unlock names and rebuilt from game data on load.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ProjectAutomata
{
    /// <summary>
    /// Event payload naming the unlock whose research started and whether it was unlocked with
    /// points.
    /// </summary>
    public struct LocalPlayerResearchStartEvent
    {
        public readonly TechTreeUnlock unlock;
        public readonly bool unlockedFromPoints;

        public LocalPlayerResearchStartEvent(TechTreeUnlock unlock, bool unlockedFromPoints)
        {
            this.unlock = unlock;
            this.unlockedFromPoints = unlockedFromPoints;
        }
    }

    [SavegameSpecialSerialized]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class ResearchExpensesHandler
    {
        /// <summary>
        /// Total research spending since the last reset. It is saved with the game so the total
        /// survives a reload.
        /// </summary>
        [SavegameSerialized]
        private float _currentResearchCost;
        public float currentResearchCost => _currentResearchCost;

        /// <summary>
        /// Costs that are zero (within float tolerance) or negative are ignored: nothing is added
        /// and no money moves. Otherwise the total grows by cost and the money goes to State's
        /// IMoneyAgent under the research-cost bill category. The bill is placed at the HQ position
        /// only when the agent is the human player and an HQ is built; otherwise it is placed at
        /// the origin. Example: three daily costs of 10, 0 and -5 leave _currentResearchCost at 10.
        /// </summary>
        public void PayDailyCost(IMoneyAgent agent, TechTreeManagerConfig config, float cost)
        {
            if (Mathf.Approximately(cost, 0) || cost < 0)
            {
                return;
            }

            _currentResearchCost += cost;

            Vector3 position = Vector3.zero;
            if (agent.actor == Player.humanPlayer && Player.humanPlayer.hqBuilt)
            {
                position = Player.humanPlayer.hq.transform.position;
            }

            ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(agent, State.instance.Get<IMoneyAgent>(), cost,
                config.researchCostsBillCategory, position);
        }

        /// <summary>
        /// Only resets the running total; the refunded amount, agent and config are not used here.
        /// </summary>
        public void RefundCurrentResearchExpenses(float refundedAmount, IMoneyAgent agent,
            TechTreeManagerConfig config)
        {
            ResetCurrentResearchCost();
        }

        public void ResetCurrentResearchCost()
        {
            _currentResearchCost = 0f;
        }
    }

    [SavegameSpecialSerialized]
    public class ResearchQueue : ISavegameSerializable
    {
        /// <summary>
        /// Raised with the new front unlock, or with null when the queue becomes empty.
        /// </summary>
        public event Action<TechTreeUnlock> activeUnlockChanged;

        public int count => _queue.Count;
        public System.Collections.Generic.List<TechTreeUnlock> unlocks => _queue;
        public TechTreeUnlock activeUnlock
        {
            get
            {
                // An empty queue has no active research, so this returns null instead of indexing.
                if (_queue.Count == 0)
                {
                    return null;
                }
                return _queue[0];
            }
        }


        /// <summary>
        /// Each unlock is written by name, so the load must be able to find every name again in
        /// GameData.
        /// </summary>
        public void Serialize(System.IO.BinaryWriter writer)
        {
            Serializer.SerializeList(writer, _queue, (w, o) => w.Write(o.name));
        }

        public void Deserialize(System.IO.BinaryReader reader)
        {
            _queue = Serializer.DeserializeList<TechTreeUnlock>(reader, r => GameData.instance.GetAsset<TechTreeUnlock>(r));
        }
        

        /// <summary>
        /// The event fires only when the added unlock is now at the front. For example, adding A to
        /// an empty queue makes A active and raises the event, while adding B after it does not.
        /// </summary>
        public void Add(TechTreeUnlock unlock)
        {
            _queue.Add(unlock);

            if (activeUnlock == unlock)
            {
                OnActiveUnlockChanged();
            }
        }
       
        /// <summary>
        /// The queue must not be empty, because _queue[0] on an empty list throws.
        /// </summary>
        public void Pop(bool removeDescendants = true)
        {
            Remove(_queue[0], removeDescendants);
        }

        public bool Contains(TechTreeUnlock unlock) => _queue.Contains(unlock);

        //--------------
        // Callbacks
        //--------------
        private void OnActiveUnlockChanged()
        {
            activeUnlockChanged?.Invoke(activeUnlock);
        }

        /// <summary>
        /// Only the first occurrence is removed, and nothing happens if the unlock is absent. The
        /// change event fires only when the front was removed. Descendants are first collected into
        /// a pooled list, so _queue is not changed while it is being enumerated. Each collected
        /// unlock is then removed with the default removeDescendants=true, so the removal cascades.
        /// Example: queue [A, B, C], where C requires B; Remove(B) removes B and then C, leaving
        /// [A].
        /// </summary>
        public void Remove(TechTreeUnlock unlock, bool removeDescendants = true)
        {
            int indexOf = _queue.IndexOf(unlock);
            if (indexOf < 0)
            {
                return;
            }

            _queue.RemoveAt(indexOf);

            if (indexOf == 0)
            {
                OnActiveUnlockChanged();
            }

            if (!removeDescendants)
            {
                return;
            }

            System.Collections.Generic.List<TechTreeUnlock> children = ListPool<TechTreeUnlock>.Get();

            foreach (TechTreeUnlock unlockInQueue in _queue) 
                //check if this unlock was one of the required in anything in queue
                if(Array.IndexOf(unlockInQueue.requiredUnlocks, unlock) >= 0)
                    //it is, flag to remove
                    children.Add(unlockInQueue);

            //recursively remove all children
            foreach(TechTreeUnlock child in children)
                Remove(child);

            // The pooled list goes back to ListPool after all recursive removals have finished
            // with it.
            ListPool<TechTreeUnlock>.Return(children);
        }

        private System.Collections.Generic.List<TechTreeUnlock> _queue = new System.Collections.Generic.List<TechTreeUnlock>();
    }
}
