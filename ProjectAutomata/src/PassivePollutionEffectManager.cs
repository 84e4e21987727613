/*
 * Finds tiles whose pollution reaches a registered effect's threshold and calls those effects once
 * per game day. Each tile holds one EffectsData slot, an effect id and threshold, in a native
 * array sized to the world. Registrations and unregistrations update the dictionaries at once but
 * are written into that array only at day end, after the previous job has completed. At each day
 * end the manager completes the last job, applies the queued changes, calls ApplyEffect for the
 * ids the job found, then snapshots pollution and schedules a new parallel job. Effects therefore
 * fire one day after the snapshot they were tested against.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace ProjectAutomata
{
    public class PassivePollutionEffectManager : ManagerBehaviour<PassivePollutionEffectManager>, IWorldReadyListener
    {
        public bool initialized { get; private set; }

        /// <summary>
        /// Ids start at 1 because 0 marks an empty tile slot in _effectData.
        /// </summary>
        private uint lastEffectIndex = 1;

        private Dictionary<uint, PassivePollutionEffect> _effects = new Dictionary<uint, PassivePollutionEffect>();
        /// <summary>
        /// Reverse map lets RegisterEffect return the existing id when the same effect registers
        /// more than once, for example from Start and again from OnWorldBecameReady.
        /// </summary>
        private Dictionary<PassivePollutionEffect, uint> _effectsInverse = new Dictionary<PassivePollutionEffect, uint>();
        private HashSet<PassivePollutionEffect> _scheduledRegisters = new HashSet<PassivePollutionEffect>();
        private HashSet<PassivePollutionEffect> _scheduledUnregisters = new HashSet<PassivePollutionEffect>();
        
        /// <summary>
        /// Static reference through which the job struct reaches _result and its lock, since the
        /// struct holds only native arrays.
        /// </summary>
        private static PassivePollutionEffectManager localInstance;
  
        private NativeArray<EffectsData> _effectData;
        private NativeArray<Color32> _pollutionData;
        private JobHandle _jobHandle;
        private object _resultLock = new object();
        /// <summary>
        /// Ids whose threshold was reached, filled by job worker threads and read at the next day
        /// end after the job completes.
        /// </summary>
        private HashSet<uint> _result = new HashSet<uint>();

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            localInstance = this;
            // One slot per tile index, so a tile belongs to at most one effect and a later
            // registration on the same tile overwrites the earlier one.
            _effectData = new NativeArray<EffectsData>(World.SizeIndex, Allocator.Persistent);
            // Left uninitialized because CopyTo overwrites it fully before each job; CopyTo needs
            // both arrays to have the same length.
            _pollutionData = new NativeArray<Color32>(World.SizeIndex, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
            
            var effects = FindObjectsOfType<PassivePollutionEffect>();
            
            // Set before the loop because PassivePollutionEffect.RegisterEffect only calls into
            // the manager once this is true.
            initialized = true;

            foreach (var passivePollutionEffect in effects)
            {
                passivePollutionEffect.RegisterEffect();
            }

            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }

        /// <summary>
        /// In some cases (destroy building, end of construction) we need to recalculate some indexes.
        /// Processes quiet fast (O(n)), so it doesn't affect the performance.
        /// </summary>
        private void OnDayEnd(GameDate gd)
        {
            // wait for job calculations from previous update
            _jobHandle.Complete();

            // A register and an unregister for the same effect cancel each other in the queues, so
            // each effect appears in at most one of these sets.
            foreach (var scheduledRegister in _scheduledRegisters)
            {
                LocalRegisterEffect(scheduledRegister);
            }
            
            foreach (var scheduledUnregister in _scheduledUnregisters)
            {
                LocalUnregisterEffect(scheduledUnregister);
            }

            // An id found by the job may have been unregistered since then; TryGetValue skips it.
            foreach (var effectId in _result)
            {
                if (_effects.TryGetValue(effectId, out PassivePollutionEffect effect))
                {
                    effect.ApplyEffect();
                }
            }

            _scheduledRegisters.Clear();
            _scheduledUnregisters.Clear();
            // Cleared before the new job is scheduled because that job adds into this same set.
            _result.Clear();

            var pollution = ManagerBehaviour<PollutionManager>.instance.nativeData;
            // The job reads this private copy, so later changes to PollutionManager's data during
            // the day do not reach it.
            pollution.CopyTo(_pollutionData);
            // Schedule new job
            var job = new FindAffectedEffectsJob
            {
                effects = _effectData,
                pollution = _pollutionData
            };
            // Each worker handles batches of 64 tile indices.
            _jobHandle = job.Schedule(_pollutionData.Length, 64);

            // Starts the worker threads now rather than at a later flush, giving the job the whole
            // day to finish.
            JobHandle.ScheduleBatchedJobs();
        }

        /// <summary>
        /// Unknown ids, including 0 from an effect that never got an id, do nothing.
        /// </summary>
        public void UnregisterEffect(uint index)
        {
            if (_effects.TryGetValue(index, out var effect))
            {
                _effectsInverse.Remove(effect);
                _effects.Remove(effect.effectId);
                _scheduledUnregisters.Add(effect);
                // Drops a registration that was never written, so its tiles are not filled in at
                // day end.
                _scheduledRegisters.Remove(effect);
            }
        }

        private void LocalUnregisterEffect(PassivePollutionEffect effect)
        {
            // Remove effect on tiles if its removed from effects
            foreach (var tile in effect.affectedTiles)
            {
                // point to "0" in effects array where nothing is happening (0 == empty)
                _effectData[tile] = new EffectsData{ index = 0, threshold = 0f };
            }
        }

        /// <summary>
        /// A known effect gets its existing id back and nothing is queued; a new one gets the next
        /// id and its tiles are queued. Example: A gets 1, A again gets 1, B gets 2. After
        /// UnregisterEffect the reverse entry is gone, so the same effect registering again gets a
        /// new id.
        /// </summary>
        public uint RegisterEffect(PassivePollutionEffect effect)
        {
            // We need to check inverse list, there may be situation when effect id is glitched and we have 2 of the same buildings
            if (!_effectsInverse.TryGetValue(effect, out uint index))
            {
                index = lastEffectIndex;
                _effectsInverse[effect] = lastEffectIndex;
                lastEffectIndex += 1;

                _scheduledRegisters.Add(effect);
                _scheduledUnregisters.Remove(effect);
            }

            _effects[index] = effect;
            return index;
        }

        /// <summary>
        /// Writes effect.effectId, which the effect only sets from RegisterEffect's return value,
        /// so this must run after that assignment; the day-end queue ensures it.
        /// </summary>
        public void LocalRegisterEffect(PassivePollutionEffect effect)
        {
            foreach (var tile in effect.affectedTiles)
            {
                _effectData[tile] = new EffectsData{index = effect.effectId, threshold = effect.pollutionThreshold};
            }
        }
        
        protected override void OnDestroy()
        {
            // The job must finish before the arrays it reads are disposed.
            _jobHandle.Complete();
            if (_effectData.IsCreated)
            {
                _effectData.Dispose();
            }
            if (_pollutionData.IsCreated)
            {
                _pollutionData.Dispose();
            }
            
            base.OnDestroy();
        }

        struct EffectsData
        {
            public uint index;
            public float threshold;
        }

        struct FindAffectedEffectsJob : IJobParallelFor
        {
            [ReadOnly] public NativeArray<EffectsData> effects;
            [ReadOnly] public NativeArray<Color32> pollution;

            public void Execute(int i)
            {
                var effect = effects[i];
                // The red byte is scaled to 0..1: r = 128 gives about 0.502, which meets a
                // threshold of 0.5 but not 0.51. Slots with id 0 are skipped.
                if (effect.index > 0 && pollution[i].r / 255f >= effect.threshold)
                {
                    // Many workers add to the same HashSet, so each add is serialized.
                    lock (localInstance._resultLock)
                    {
                        localInstance._result.Add(effect.index);
                    }
                }
            }
        }
    }
}
