/*
 * Adds a building's pollution to PollutionManager over its affected tiles while it is working, and
 * removes it when it stops, is demolished or changes owner. A periodic check recomputes the
 * owner-based factor and the building efficiency. When either has changed, the pollution is
 * removed so the next registration uses the new pollutionAmount. Timed modifiers are counted down
 * on each check and dropped when expired. pollutionAmount is the product of the rate, the
 * efficiency formula (fed the cached efficiency), the owner factor and the difficulty intensity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class PolluterBuilding : BuildingBehaviour, IBuildingCreatedCallbackReceiver, IFormulaArgumentsProvider, ICustomUpdateble
    {
        [Serializable, SavegameSpecialSerialized]
        public class PollutionModifier
        {
            [SavegameSerialized] public float duration;
            [SavegameSerialized] public float amount;
        }

        /// <summary>
        /// By default checks run every 1 to 2 seconds.
        /// </summary>
        public RandomAwait _updateInterval = new RandomAwait { intervalMin = 1f, intervalMax = 2f };

        private List<int> _affectedTiles = new List<int>();
        private LazyComponentRef<IBuildingEfficiency> _efficiency;
        /// <summary>
        /// Cached efficiency, passed to the formula so pollutionAmount stays in step with what was
        /// registered until a change is detected.
        /// </summary>
        private float _currentEfficiency = 1f;
        private float _pollutionFactor = 1f;
        [SavegameSerialized]
        private List<PollutionModifier> _pollutionModifiers = new List<PollutionModifier>();
        /// <summary>
        /// Whether this building's pollution is currently added to PollutionManager; only
        /// UpdateRegistration changes it.
        /// </summary>
        private bool _registered;
        /// <summary>
        /// Scaled time accumulated since the last check, used to count down modifier durations by
        /// the full elapsed interval.
        /// </summary>
        private float _timeSinceLastUpdate;

        /// <summary>
        /// How much pollution is this building generating
        /// </summary>
        public float pollutionAmount => pollutionRate * (float)efficiencyFormula.Evaluate(this) * _pollutionFactor * GetPollutionDifficultyIntensity();

        /// <summary>
        /// How much pollution does the building creates
        /// </summary>
        public float pollutionRate;

        /// <summary>
        /// Used in place of 1 for any owner other than Player.activeActor.
        /// </summary>
        public float aiPollutionFactor;

        [GameDataObjectProperty(typeof(Formula))]
        public Formula efficiencyFormula;
        
        private IBuildingEfficiency buildingEfficiency => _efficiency.Get(this);

        /// <summary>
        /// Called by the building when everything is ready.
        /// </summary>
        /// <param name="building">The building that called us.</param>
        public void OnCreated(Building building)
        {
            // Without an IBuildingEfficiency component, efficiency is taken as 1.
            _currentEfficiency = buildingEfficiency?.efficiency ?? 1f;

            // Save tiles that are affected by this polluter so we can remove it later
            this.building.topology.GetAffectedTiles((ICollection<int>) _affectedTiles);

            this.building.onDemolish += OnDemolished;
            _pollutionFactor = GetPollutionFactor(building.GetOwner());

            this.building.onOwnerChanged += OwnerChanged;
        }

        private void OnEnable()
        {
            ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
        }

        /// <summary>
        /// Convert actor into state used for pollution factor
        /// </summary>
        /// <param name="actor">Actor which to check for</param>
        /// <returns>Pollution multiplier</returns>
        private float GetPollutionFactor(IActor actor)
        {
            // Example: an AI owner with aiPollutionFactor 0.5, a region modifier of 1.2 and one
            // modifier with amount 2 gives 0.5 × 1.2 × 2 = 1.2. Modifiers multiply, so an amount
            // of 0 stops this building's pollution and several modifiers compound.
            var pollutionFactor = actor == Player.activeActor ? 1f : aiPollutionFactor;
            pollutionFactor *= actor.modifiers.GetPollutionRateModifier(building.prefab, building.region);
            for (var i = 0; i < _pollutionModifiers.Count; i++)
            {
                pollutionFactor *= _pollutionModifiers[i].amount;
            }
            return pollutionFactor;
        }

        GameObject ICustomUpdateble.gameObject => gameObject;
        bool ICustomUpdateble.isActiveAndEnabled => isActiveAndEnabled;
        public void CustomUpdate()
        {
            // Scaled time, so checks and modifier countdowns follow game speed and stop at a time
            // scale of 0.
            var deltaTime = Time.deltaTime;
            _timeSinceLastUpdate += deltaTime;
            if (_updateInterval.Tick(deltaTime))
            {
                InternalUpdate();
                _timeSinceLastUpdate = 0f;
            }
        }

        private void InternalUpdate()
        {
            var newFactor = GetPollutionFactor(building.GetOwner());
            // The pollution is removed here and added back by the call below in the same pass,
            // because the registered amount can't change without a remove and add.
            if (!Mathf.Approximately(newFactor, _pollutionFactor))
            {
                UpdateRegistration(false);
                _pollutionFactor = newFactor;
            }

            if (buildingEfficiency != null && !Mathf.Approximately(_currentEfficiency, buildingEfficiency.efficiency))
            {
                UpdateRegistration(false);
                _currentEfficiency = buildingEfficiency.efficiency;
            }

            var isWorking = building.IsStateFlagSet(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet | BuildingStateFlags.IsWorking);
            // Registers only while working with positive pollution; for example an AI owner with
            // aiPollutionFactor 0 stays unregistered.
            UpdateRegistration(isWorking && pollutionAmount > 0f);
            // A modifier reaching 0 is removed on the following check, and since
            // GetPollutionFactor runs before this loop the factor drops only on the check after
            // that.
            for (int i = _pollutionModifiers.Count - 1; i >= 0; i--)
            {
                if (_pollutionModifiers[i].duration <= 0f)
                {
                    Utils.RemoveAtUnsorted(_pollutionModifiers, i);
                }
                else
                {
                    _pollutionModifiers[i].duration =
                        Mathf.Max(_pollutionModifiers[i].duration - _timeSinceLastUpdate, 0f);
                }
            }
        }

        private void OwnerChanged(IActorOwned building, IActor oldOwner, IActor newOwner)
        {
            // Remove current pollution and update factor
            _pollutionFactor = GetPollutionFactor(newOwner);
            // The factor is already updated, so the next check re-registers with the new owner's
            // amount, including its own difficulty intensity.
            UpdateRegistration(false);
        }

        private void OnDemolished(Building building, IActor demolisher, IActor owner)
        {
            // Remove pollution if it was registered
            if(_registered)
                UpdateRegistration(false);
        }

        private void UpdateRegistration(bool register)
        {
            // No-op when the state already matches, so repeated calls never add or remove twice.
            if (register == _registered)
                return;
            
            // Before PollutionManager is initialized nothing changes and _registered keeps its
            // value, so a later check retries.
            if (!ManagerBehaviour<PollutionManager>.instance.isInitialized)
                return;

            if (register)
            {
                // The amount is fixed at registration; later factor or efficiency changes reach
                // PollutionManager only through a remove and re-register.
                ManagerBehaviour<PollutionManager>.instance.RegisterPolluter(_affectedTiles, pollutionAmount);
            }
            else
            {
                ManagerBehaviour<PollutionManager>.instance.RemovePolluter(_affectedTiles);
            }

            _registered = register;
        }

        /// <summary>
        /// The formula reads "efficiency" from here during Evaluate(this), so pollutionAmount uses
        /// the cached value, not the live efficiency.
        /// </summary>
        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
            arguments["efficiency"] = _currentEfficiency;
        }

        /// <summary>
        /// Evaluates the same formula for a caller-chosen efficiency without touching cached state;
        /// the pooled dictionary is returned after use.
        /// </summary>
        public float GetPollutionModifierForEfficiency(float efficiency)
        {
            var arguments = DictionaryPool<string, double>.Get();
            arguments["efficiency"] = efficiency;
            var modifier = (float)efficiencyFormula.EvaluateWithArguments(arguments);
            DictionaryPool<string, double>.Return(arguments);
            return modifier;
        }

        /// <summary>
        /// Same product as pollutionAmount, but for the given efficiency instead of the cached one.
        /// </summary>
        public float GetPollutionForEfficiency(float efficiency)
        {
            float pollutionModifier = GetPollutionModifierForEfficiency(efficiency);
            return pollutionRate * _pollutionFactor * pollutionModifier * GetPollutionDifficultyIntensity();
        }
        
        private float GetPollutionDifficultyIntensity()
        {
            float pollutionIntensity = ManagerBehaviour<GameParametersManager>.instance.difficulty.pollutionIntensity;
            // Owners other than the active player are capped at 1: intensity 1.5 gives 1.5 for the
            // player and 1 for others, while 0.5 applies to both.
            if (building.buildingOwner != Player.activeActor)
                pollutionIntensity = Mathf.Min(pollutionIntensity, 1f);

            return pollutionIntensity;
        }

        /// <summary>
        /// Takes effect at the next check, when the changed factor triggers a remove and
        /// re-register.
        /// </summary>
        public void AddPollutionModifier(PollutionModifier modifier)
        {
            _pollutionModifiers.Add(modifier);
        }

        public void RemovePollutionModifier(PollutionModifier modifier)
        {
            _pollutionModifiers.Remove(modifier);
        }

        private void OnDestroy()
        {
            if (building != null)
            {
                building.onOwnerChanged -= OwnerChanged;
            }
        }
    }
}
