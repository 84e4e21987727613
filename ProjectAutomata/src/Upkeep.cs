/*
 * Charges a building's running cost. Each day end adds a thirtieth of the monthly amount that
 * currently applies. Each month end sends the accumulated sum from the owner to the building's
 * settlement, or to State when there is none, and logs upkeep and uptime for analysis. The monthly
 * amount is a share of the base cost plus amounts from registered module delegates, times
 * difficulty, actor and efficiency modifiers. It never drops below a floor that the modifiers do
 * not scale. While shouldPayUpkeep is false, only that floor accrues.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    [RequireComponent(typeof(Building))]
    public class Upkeep : BuildingBehaviour
    {
        // Serialized
        [GameDataObjectProperty(typeof(Formula))]
        public Formula monthlyUpkeep;
        /// <summary>
        /// Fraction of the base share used as the floor. With a share of 250, 0.25 gives 62.5.
        /// </summary>
        public float minUpkeep = 0.25f;
        public bool requireCanWorkState = true;

        [Range(0, 1.0f)]
        public float buildingCostPercentage = 0.25f;

        public bool onlyIfUserEnabled = true; // Buildings which are disabled pay only the minimum upkeep

        private LazyComponentRef<IBuildingEfficiency> _efficiency;

        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition upkeepAnalysisItemDef;

        [GameDataObjectProperty(typeof(AnalysisItemDefinition))]
        public AnalysisItemDefinition uptimeAnalysisItemDef;

        // This is so that Modules can register themselves with the Upkeep component and
        // return upkeep data when GetMonthlyUpkeep is called
        public delegate float AdditionalUpkeepDelegate();

        /// <summary>
        /// Created in Awake, so registration and GetMonthlyUpkeep need Awake to have run.
        /// </summary>
        private List<AdditionalUpkeepDelegate> delegates;

        /// <summary>
        /// Upkeep accrued since the last month end. It is saved, so a loaded game pays the partial
        /// month.
        /// </summary>
        [SavegameSerialized] private float upkeep;
        /// <summary>
        /// Days since the last month end on which the building was both user-enabled and working.
        /// </summary>
        [SavegameSerialized] private int daysUp;

        /// <summary>
        /// Thirty daily additions of this fraction add up to one monthly amount.
        /// </summary>
        private const float ONE_OVER_DAYS_IN_A_MONTH = 1.0f / 30.0f;

        private IBuildingEfficiency efficiency => _efficiency.Get(this);

        public float totalMonthlyUpkeepWithoutModifiers =>
            GetMonthlyUpkeep(GetMonthlyUpkeepOptions.WITH_ADDITIONAL_UPKEEP);

        public float totalMonthlyUpkeep => GetMonthlyUpkeep();
        public float totalActiveMonthlyUpkeep => GetActiveMonthlyUpkeep();

        /// <summary>
        /// Each check can be switched off by its flag. When either enabled check fails, only the
        /// floor is charged.
        /// </summary>
        public bool shouldPayUpkeep =>
            (!requireCanWorkState || building.IsStateFlagSet(BuildingStateFlags.CanWork))
            && (!onlyIfUserEnabled || building.IsStateFlagSet(BuildingStateFlags.UserEnabled));

        public void DeregisterAdditionalUpkeep(AdditionalUpkeepDelegate d)
        {
            delegates.Remove(d);
        }

        public void RegisterAdditionalUpkeep(AdditionalUpkeepDelegate d)
        {
            delegates.Add(d);
        }

        [Flags]
        public enum GetMonthlyUpkeepOptions
        {
            PURE = 0,
            WITH_ADDITIONAL_UPKEEP = 1 << 0,
            WITH_MODIFIERS = 1 << 1,
            WITH_EVERYTHING = WITH_ADDITIONAL_UPKEEP | WITH_MODIFIERS,
        }

        // Called by who's displaying the upkeep info in the building contextUI
        // and by the GetActiveMonthlyUpkeep method
        public float GetMonthlyUpkeep(
            GetMonthlyUpkeepOptions options = GetMonthlyUpkeepOptions.WITH_EVERYTHING,
            UpkeepModifierType modifierType = UpkeepModifierType.ALL)
        {
            // Example: base cost 1000 and percentage 0.25 give 250, with a floor of 62.5. A module
            // delegate adding 50 makes 300, a 0.5 modifier gives 150, and Max keeps 150. The local
            // minUpkeep holds that floor, while this.minUpkeep is the field fraction.
            float curCost = building.baseCost * buildingCostPercentage;
            float minUpkeep = curCost * this.minUpkeep;
            float final = curCost;

            // Collect any additional upkeep by Modules the Building may have
            if ((options & GetMonthlyUpkeepOptions.WITH_ADDITIONAL_UPKEEP) != 0)
            {
                foreach (AdditionalUpkeepDelegate d in delegates)
                {
                    final += d();
                }
            }

            if ((options & GetMonthlyUpkeepOptions.WITH_MODIFIERS) != 0)
            {
                final *= GetUpkeepModifier(modifierType);
            }

            return Mathf.Max(final, minUpkeep);
        }

        /// <summary>
        /// Uses the default options, so delegates and all modifiers apply whenever the building
        /// should pay.
        /// </summary>
        public float GetActiveMonthlyUpkeep()
        {
            if (!shouldPayUpkeep)
            {
                return GetMinUpkeep();
            }

            return GetMonthlyUpkeep();
        }

        public float GetMinUpkeep()
        {
            float curCost = building.baseCost * buildingCostPercentage;
            float minUpkeep = curCost * this.minUpkeep;
            return minUpkeep;
        }

        private void Awake()
        {
            delegates = new List<AdditionalUpkeepDelegate>();
        }

        private void Start()
        {
            if (analysis != null)
            {
                analysis.InitializeAnalysisItemDefUsages(new[] {upkeepAnalysisItemDef, uptimeAnalysisItemDef});
            }

            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
            ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
        }

        private void OnDestroy()
        {
            if (ManagerBehaviour<TimeManager>.instance != null)
            {
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
                ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
            }
        }

        private void OnDayEnd(GameDate gd)
        {
            UpdateUpkeep();
            UpdateUpTime();
        }

        private void UpdateUpkeep()
        {
            // Reads the current active amount each day. A building that stops working mid-month
            // therefore pays only the floor for those days.
            upkeep += totalActiveMonthlyUpkeep * ONE_OVER_DAYS_IN_A_MONTH;
        }

        private void UpdateUpTime()
        {
            if (!building.IsStateFlagSet(BuildingStateFlags.UserEnabled) ||
                !building.IsStateFlagSet(BuildingStateFlags.IsWorking))
            {
                return;
            }

            daysUp++;
        }

        private void OnMonthEnd(GameDate gd)
        {
            if (analysis != null)
            {
                analysis.LogAnalysisData(upkeepAnalysisItemDef, upkeep);
                // Uptime as a percentage of a fixed 30 days. For example, 15 working days log 50.
                analysis.LogAnalysisData(uptimeAnalysisItemDef, ((double)daysUp / (double)30) * 100.0);
            }

            if (upkeep > 0.0f)
            {
                // The money goes from the owner's money agent to the settlement's agent, or to
                // State's agent when the building has no settlement.
                IMoneyAgent receiver = building.settlement
                    ? building.settlement.Get<IMoneyAgent>()
                    : State.instance.Get<IMoneyAgent>();

                ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(building.buildingOwner.Get<IMoneyAgent>(),
                                                                      receiver, upkeep,
                                                                      ManagerBehaviour<MoneyManager>.instance
                                                                                                    .upkeepCategory,
                                                                      transform.position);
            }

            // Both counters restart at every month end, including when nothing was paid.
            upkeep = 0.0f;
            daysUp = 0;
        }

        /// <summary>
        /// Multiplies together the factors selected by the flags, and returns 1 when none are
        /// selected. Efficiency is clamped at 0, so a negative value gives 0 rather than a negative
        /// product. A null efficiency counts as 1.
        /// </summary>
        public float GetUpkeepModifier(UpkeepModifierType modifierType = UpkeepModifierType.ALL)
        {
            float modifier = 1.0f;
            if ((modifierType & UpkeepModifierType.DIFFICULTY) != 0)
            {
                modifier *=
                    ManagerBehaviour<GameParametersManager>.instance.GetDifficultyParameters(building.buildingOwner)
                                                           .upkeep;
            }

            if ((modifierType & UpkeepModifierType.ACTOR_MODIFIERS) != 0)
            {
                modifier *= building.buildingOwner.modifiers.GetUpkeepModifier(building);
            }

            if ((modifierType & UpkeepModifierType.BUILDING_EFFICIENCY) != 0)
            {
                // Efficiency also can affect upkeep, this is typically for the Transmitter Core
                // Efficiency is the percentage of upkeep paid
                modifier *= Mathf.Max(efficiency?.upkeepModifier ?? 1.0f, 0.0f);
            }

            return modifier;
        }
    }
}
