/*
 * At each day end, starts a pass that applies pollution effects to the actor's buildings that are
 * affected by pollution. The pass is spread over frames, with updateCountPerFrame buildings
 * handled per Update. _updateIndex holds the position between frames, and _updating stays true
 * while a pass is unfinished. Nothing runs while the actor is a dead IKillable.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class PollutionEffectsHandler : ActorComponent
    {
        public int updateCountPerFrame = 30;
        
        private bool _updating;
        private int _updateIndex;

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);
            
            TimeManager.instance.onDayEnd += OnDayEnd;
        }

        private void OnDestroy()
        {
            if (TimeManager.instance)
                TimeManager.instance.onDayEnd -= OnDayEnd;
        }

        /// <summary>
        /// A new pass starts only when the index is zero, so a day end that falls mid-pass does not
        /// restart it.
        /// </summary>
        private void OnDayEnd(GameDate gd)
        {
            if (_updateIndex == 0)
                _updating = true;
        }

        private void ApplyPollutionEffects()
        {
            ReadOnlyList<BuildingPollutionEffect> affectedList = GetAffectedbyPollution();
            // Example: with 30 per frame and 75 buildings, the frames handle indices 0–29, 30–59
            // and 60–74. After the third frame the index equals the count, so _updating turns
            // false.
            int c = updateCountPerFrame;
            for (; _updateIndex < affectedList.count; _updateIndex++)
            {
                affectedList[_updateIndex].ApplyPollutionEffect();
                if (--c == 0)
                {
                    _updateIndex++;
                    break;
                }
            }

            _updating = _updateIndex < affectedList.count;
        }

        private ReadOnlyList<BuildingPollutionEffect> GetAffectedbyPollution()
        {
            // The list is wrapped again on every frame, so a change in the building count shows up
            // in the next frame.
            return new ReadOnlyList<BuildingPollutionEffect>(actor.buildings.affectedByPollution);
        }

        private void Update()
        {
            // A dead actor pauses the pass without resetting the index.
            IKillable killable = actor as IKillable;
            if (killable != null && killable.isDead)
                return;
            
            if (!_updating)
            {
                // The index is reset while idle, so the next day end starts again from the first
                // building.
                _updateIndex = 0;
                return;
            }

            ApplyPollutionEffects();
        }
    }
}
