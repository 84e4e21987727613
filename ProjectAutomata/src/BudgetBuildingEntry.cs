/*
 * Budget entry that sums building analysis values over a date range. SetDataRange asks every
 * analysis for every definition's values, adds each value to the running total and to a per-day
 * sum, and counts the values. When the first definition is AVERAGED, the per-day sums are divided
 * by the number of analyses and the total by the value count. The sorted per-day points become
 * historicalData and the formatted total becomes aggregatedDataString.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    public class BudgetBuildingEntry : BudgetViewModelEntry
    {
        public override List<Vector2> historicalData
        {
            get { return _historicalData; }
        }

        protected List<Vector2> _historicalData = new List<Vector2>();
        protected List<BuildingAnalysis> _analyses;
        protected List<AnalysisItemDefinition> _analysisItems;

        public BudgetBuildingEntry(string name, Color color, SVGAsset icon, List<BuildingAnalysis> analyses, List<AnalysisItemDefinition> analysisDefs, EntryType entryType)
        {
            _aggregatedData = 0;
            _name = name;
            _icon = icon;
            _color = color;
            _analyses = analyses;
            _entryType = entryType;
            _analysisItems = analysisDefs;
            _entryType = entryType;
        }

        public override void SetDataRange(GameDate fromDate, GameDate toDate)
        {
            _aggregatedData = 0;
            Dictionary<int, float> historicalData = new Dictionary<int, float>();
            _historicalData.Clear();
            int amountOfDaysUsed = 0;

            // A range starting at day 0 or earlier gets a (0,0) point before the collected days
            // are added.
            if (fromDate.CountDays() <= 0)
            {
                _historicalData.Add(new Vector2(0,0));
            }

            foreach (BuildingAnalysis analysis in _analyses)
            {
                foreach (AnalysisItemDefinition definition in _analysisItems)
                {
                    IEnumerable<BuildingAnalysis.TimeValue> values = analysis.GetValues(definition, fromDate, toDate);

                    // An analysis with no values for a definition is skipped and adds nothing to
                    // the counts.
                    if (values == null)
                    {
                        continue;
                    }

                    foreach (BuildingAnalysis.TimeValue value in values)
                    {
                        int day = value.date.CountDays();

                        _aggregatedData += value.value;
                        // This counts values, not distinct days. Two analyses each reporting the
                        // same day add 2.
                        amountOfDaysUsed++;

                        float v = 0f;

                        historicalData.TryGetValue(day, out v);
                        historicalData[day] = v + (float)value.value;
                    }
                }
            }

            // The averaging choice reads only the first definition, so _analysisItems must hold at
            // least one item. It also needs at least one value and one analysis.
            bool averageHistData = (_analysisItems[0].processingType == AnalysisItemOverallProcessingType.AVERAGED &&
                                    amountOfDaysUsed > 0 && _analyses.Count > 0);

            foreach (var kvp in historicalData)
            {
                // Example: 2 analyses each report 10 on days 5, 6 and 7. Each day sums to 20 and
                // is plotted as 10, while the total 60 is divided by 6 values to give 10.
                _historicalData.Add(new Vector2(kvp.Key, averageHistData ? (kvp.Value / _analyses.Count) : kvp.Value)); }

            _historicalData.Sort((v1, v2) => v1.x.CompareTo(v2.x));
            
            if (averageHistData)
            {
                _aggregatedData /= amountOfDaysUsed;
            }

            _aggregatedDataString = FormatData((float)_aggregatedData);
        }

        public override string FormatData(float data)
        {
            if (_entryType == EntryType.Currency)
            {
                return Currency.ToString(data);
            }
            else
            {
                // Every non-Currency type, Amount included, is rounded up and given a percent
                // sign: 12.1 becomes "13%".
                return Mathf.CeilToInt(data).ToString() + "%";

            }
        }
    }
}
