/*
 * A demolishable resource node that needs a number of game days of construction before it can be
 * harvested. The countdown in _constructDays drops at each day end through a TimeManager
 * subscription and is saved in the savegame's spawnTime. OnConstructionCompleted fires when the
 * countdown reaches zero.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ProjectAutomata
{
    public class ResourceNodeConstructable : ResourceNodeDemolishable
    {
        /// <summary>
        /// -1 marks a countdown that has not started yet.
        /// </summary>
        private int _constructDays = -1;

        [Header("Constructable")]
        public GamePeriod constructTime;

        public ConstructionCompletedEvent OnConstructionCompleted;

        public override bool canBeHarvested => _constructDays <= 0;

        public override void Initialize(int tileIndex)
        {
            // Only a fresh node reaches this branch. LoadSavegameData sets the saved count before
            // calling base, so loading neither resets the countdown nor subscribes a second time.
            if (_constructDays == -1)
            {
                _constructDays = constructTime.CountDays();
                ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
            }
            base.Initialize(tileIndex);
        }

        public override void LoadSavegameData(SavegameResourceNodeData data)
        {
            _constructDays = data.spawnTime;
            if (!canBeHarvested)
                ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
            base.LoadSavegameData(data);
        }

        public override SavegameResourceNodeData GetSaveData()
        {
            SavegameResourceNodeData data = base.GetSaveData();
            data.spawnTime = _constructDays;
            return data;
        }

        /// <summary>
        /// With 3 construction days, the ends of days one, two and three leave 2, 1 and 0; the
        /// third completes construction and unsubscribes.
        /// </summary>
        private void OnDayEnd(GameDate gd)
        {
            if (--_constructDays <= 0)
            {
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
                OnConstructionCompleted.Invoke(this);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Only a pending countdown still holds a subscription; the instance check covers a
            // TimeManager that is already gone.
            if (!canBeHarvested && ManagerBehaviour<TimeManager>.instance)
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
        }

        [System.Serializable]
        public class ConstructionCompletedEvent : UnityEvent<ResourceNode>
        {
        }
    }
}
