/*
 * Wraps one building for the analysis list. It caches formatted efficiency percentages when built,
 * and recomputes last-month and last-year efficiency and expense figures each time Update runs.
 * Those figures come from the building's BuildingAnalysis component, looked up by the entries of
 * the shared AnalysisItems passed to the constructor. The toggle, enable and disable methods only
 * change the building's UserEnabled state flag, which buildingEnabled reads back.
 */
using SVGImporter;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildingAnalysisView 
    {
        public Building building { get; }
        public DataCategory buildingCategory => building.category; 
        public BuildingEfficiency efficiency { get; }
        /// <summary>
        /// Uses Unity's object-to-bool conversion, so this is true only while the
        /// BuildingEfficiency component exists and has not been destroyed.
        /// </summary>
        public bool hasEfficiency => efficiency;

        private string[] _efficiencyValues;
        public string[] efficiencyValues
        {
            get
            {
                // The array is filled only when the building has a BuildingEfficiency component.
                // Without one, the getter logs an error and substitutes a six-entry array of null
                // strings, which is kept for later reads.
                if (_efficiencyValues == null)
                {
                    Debug.LogError("_efficiencyValues is null!");
                    _efficiencyValues = new string[6];
                }
                return _efficiencyValues;
            }
        }

        public int lastYearEfficiency { get; private set; }
        public int lastMonthEfficiency { get; private set; }
        public int lastMonthExpenses { get; private set; }
        public int lastYearExpenses { get; private set; }
        public string lastMonthExpensesString { get; private set; }
        public string lastYearExpensesString { get; private set; }

        public int index { get; set; }

        public SVGAsset icon => building.svgIcon;
        public string name => building.buildingName;
        public string categoryName => building.category.categoryName;
        /// <summary>
        /// The building is tested first, so a destroyed building reads as disabled.
        /// </summary>
        public bool buildingEnabled => building && building.IsStateFlagSet(BuildingStateFlags.UserEnabled);

        private AnalysisItems analysisItems;
        private BuildingAnalysis analysis;

        public BuildingAnalysisView(Building building, AnalysisItems analysisItems)
        {
            this.building = building;
            this.analysisItems = analysisItems;
            this.analysis = building.GetComponent<BuildingAnalysis>();

            this.efficiency = this.building.GetComponent<BuildingEfficiency>();
            if (this.efficiency)
            {
                // Holds one string per basic efficiency modifier, rounded down. For example, 0.755
                // becomes FloorToInt(75.5) = 75 and is shown as "75%".
                _efficiencyValues = new string[this.efficiency.basicEfficiencyModifierValues.Length];
                for (int i = 0; i < this.efficiency.basicEfficiencyModifierValues.Length; ++i)
                {
                    _efficiencyValues[i] = Mathf.FloorToInt(efficiency.GetBasicEfficiencyAtIndex(i) * 100) + "%";
                }
            }
        }

        public void Update(GameDate today)
        {
            // Efficiency rounds up and is capped at 100. For example, 99.2 gives 100, and 130.4
            // gives 131, which is capped to 100.
            lastMonthEfficiency = Mathf.Min(100, Mathf.CeilToInt((float)analysis.GetLastMonthValue(analysisItems.efficiency)));
            lastYearEfficiency = Mathf.Min(100, Mathf.CeilToInt((float)analysis.GetLastYearValue(analysisItems.efficiency)));

            // Upkeep and dispatch cost are rounded up separately before adding. For example, 10.2
            // and 3.1 give 11 + 4 = 15, not 14.
            lastMonthExpenses = Mathf.CeilToInt((float)analysis.GetLastMonthValue(analysisItems.upkeep));
            lastMonthExpenses += Mathf.CeilToInt((float)analysis.GetLastMonthValue(analysisItems.dispatchCost));

            lastYearExpenses = Mathf.CeilToInt((float)analysis.GetLastYearValue(analysisItems.upkeep));
            lastYearExpenses += Mathf.CeilToInt((float)analysis.GetLastYearValue(analysisItems.dispatchCost));

            // The strings are cached here so the UI can read them between updates without
            // reformatting.
            lastMonthExpensesString = Currency.ToString(lastMonthExpenses);
            lastYearExpensesString = Currency.ToString(lastYearExpenses);
        }

        /// <summary>
        /// Inverts whatever the flag currently is, so two calls restore the original state.
        /// </summary>
        public void ToggleBuilding()
        {
            if (building != null)
            {
                var userEnabled = building.IsStateFlagSet(BuildingStateFlags.UserEnabled);
                building.SetStateFlag(BuildingStateFlags.UserEnabled, !userEnabled);
            }
        }

        public void EnableBuilding()
        {
            if (building != null)
            {
                building.SetStateFlag(BuildingStateFlags.UserEnabled, true);
            }
        }

        public void DisableBuilding()
        {
            if (building != null)
            {
                building.SetStateFlag(BuildingStateFlags.UserEnabled, false);
            }
        }
    }
}
