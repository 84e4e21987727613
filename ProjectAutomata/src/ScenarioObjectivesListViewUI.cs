/*
 * View model for scenario objectives. Each category holds entries with a target amount, a measure,
 * a deadline in years and selected/optional flags. Initialize builds the default list: one
 * expanded money category with priority -1. OnEnable then starts a task, once per instance, that
 * adds a category for each top-level product category and an entry for each categorized product,
 * then sorts by priority. IsInitialized reports whether that task has completed. A static copy of
 * the localizations lets entries format year text without a reference to the view.
 */
using SVGImporter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [LocalizedType]
    public class ScenarioObjectivesListViewUI : NewGameOptionExpandableViewModel<ScenarioOptionObjectivesData>
    {
        /// <summary>
        /// Group of entries under one heading; minimized starts true, so every group except the
        /// money one begins collapsed.
        /// </summary>
        [System.Serializable]
        public class ObjectiveCat
        {
            public int priority
            {
                get;
                set;
            }
            public string name
            {
                get;
                set;
            }

            public void ToggleMinimized()
            {
                this.minimized = !this.minimized;
            }

            public bool minimized
            {
                get;
                set;
            } = true;

            public List<ObjectiveEntry> objectiveEntries = new List<ObjectiveEntry>();

        }

        [System.Serializable]
        public class ObjectiveEntry
        {
            /// <summary>
            /// Upper bound applied by IncreaseTime.
            /// </summary>
            public const int MAX_YEARS = 120;
            /// <summary>
            /// Holds the ProductDefinition for product entries; the money entry leaves it null.
            /// </summary>
            public object userData;
            public string name
            {
                get;
                set;
            }
            public bool selected
            {
                get;
                set;
            }
            public int amount
            {
                get;
                set;
            }
            public string measure
            {
                get;
                set;
            }
            public int time
            {
                get;
                set;
            }
            public bool optional
            {
                get;
                set;
            }
            public SVGAsset icon
            {
                get;
                set;
            }
            /// <summary>
            /// Singular only when time is exactly 1, giving "1 Year" but "20 Years"; before any
            /// OnEnable the word part is empty.
            /// </summary>
            public string timeString => time == 1 ? $"{time} {staticLocalizations?.year}" : $"{time} {staticLocalizations?.years}";

            public void IncreaseTime(int amount)
            {
                // Clamped, so 115 plus 10 gives 120.
                time = Mathf.Min(MAX_YEARS, time + amount);
            }

            public void DecreaseTime(int amount)
            {
                // Never below 1, so 3 minus 5 gives 1.
                time = Mathf.Max(1, time - amount);
            }

            public void SetAmountParsed(string amountStr)
            {
                // Every non-digit is stripped before parsing, so "10,000,000 $" gives 10000000.
                // Input with no digits makes int.Parse throw FormatException, and too many digits
                // throw OverflowException.
                amount = int.Parse(Regex.Replace(amountStr, @"[^\d]", ""));
            }

            public void SetTimeParsed(string timeStr)
            {
                // Uses the same digit extraction, so "25 Years" gives 25.
                time = Mathf.Abs(int.Parse(Regex.Replace(timeStr, @"[^\d]", "")));
            }

            public void ToggleSelected()
            {
                selected = !selected;
            }

            public void ToggleOptional()
            {
                optional = !optional;
            }
        }

        [System.Serializable]
        [LocalizedType]
        public class Localizations
        {
            /// <summary>
            /// Inspector defaults; entries read them through staticLocalizations.
            /// </summary>
            public string year = "Year";
            public string years = "Years";
        }

        [HideInInspector]
        public bool winOneMode
        {
            get => optionValue.winOneMode;
            set => optionValue.winOneMode = value;
        }
        public List<ObjectiveCat> categories
        {
            // The getter returns null while optionValue is null, but the setter requires
            // optionValue.
            get => optionValue?.categories;
            set => optionValue.categories = value;
        }
        /// <summary>
        /// Defaults for new entries: the money target, each product's amount, and the deadline in
        /// years.
        /// </summary>
        public int defaultMoneyObjectiveAmount = 10000000;
        public int defaultProductAmount = 100;
        public int defaultObjectiveYears = 20;
        [FormerlySerializedAs("_localizations")]
        public Localizations localizations;
        /// <summary>
        /// Shared by all instances; the most recently enabled view supplies the text.
        /// </summary>
        private static Localizations staticLocalizations;
        [GameDataObjectProperty(typeof(ScenarioCategory))]
        public ScenarioCategory moneyObjectiveCategory;
        [GameDataObjectProperty(typeof(ScenarioCategory))]
        public ScenarioCategory productCateogry;
        /// <summary>
        /// Filling task started by OnEnable; once set, it is never replaced.
        /// </summary>
        private System.Threading.Tasks.Task InitializeTask;


        public bool IsInitialized {
            get {
                // False before the task exists.
                return InitializeTask?.IsCompleted ?? false;
            }
        }

        private void OnEnable()
        {
            // Assigned first, so that timeString works for entries created afterwards.
            staticLocalizations = this.localizations;
            // Runs once, and only when a category list already exists, such as after Initialize.
            if (InitializeTask == null && categories != null)
            {
                InitializeTask = InitializeEntries(categories);
            }
        }

        public void ToggleWinOneMode()
        {
            winOneMode = !winOneMode;
        }

        protected override void Initialize()
        {
            // Replaces any existing list, so previously added product categories are dropped.
            categories = new List<ObjectiveCat>();
            var moneyObjCat = new ObjectiveCat()
            {
                name = moneyObjectiveCategory.categoryName,
                objectiveEntries = new List<ObjectiveEntry>(){
                    new ObjectiveEntry(){
                        amount = defaultMoneyObjectiveAmount,
                        icon = moneyObjectiveCategory.svgIcon,
                        name = moneyObjectiveCategory.categoryName,
                        time = defaultObjectiveYears,
                        measure = moneyObjectiveCategory.objectiveMeasure
                    }
                },
                priority = -1
            };
            categories.Add(moneyObjCat);
            // The money category is the only one, so it is the one expanded.
            categories.First().minimized = false;
        }


        /// <summary>
        /// Each Task.Yield hands control back to the caller, so the list grows over several
        /// resumptions rather than in one pass.
        /// </summary>
        private async System.Threading.Tasks.Task InitializeEntries(List<ObjectiveCat> objectives)
        {
            var products = GameData.instance.GetAssets<ProductDefinition>();
            foreach (var product in products)
            {
                // Products without a category are skipped.
                if (product.category){
                    var catName = product.category.TopLevelCategory().categoryName;
                    // Matched by the top-level name, so products under the same root share one
                    // category, including an existing category with that name.
                    ObjectiveCat cat = objectives.FirstOrDefault(c => c.name == catName);
                    if(cat == null){
                        // Priority comes from the uiOrder of the first such product's own
                        // category, not from the top-level one.
                        cat = new ObjectiveCat()
                        {
                            name =  catName,
                            objectiveEntries = new List<ObjectiveEntry>(),
                            priority = product.category.uiOrder
                        };
                        objectives.Add(cat);
                        await System.Threading.Tasks.Task.Yield();
                    }
                    // Every product entry shares productCateogry's measure and starts with the
                    // default amount and years.
                    cat.objectiveEntries.Add(new ObjectiveEntry()
                    {
                        userData = product,
                        name = product.productName,
                        amount = defaultProductAmount,
                        time = defaultObjectiveYears,
                        icon = product.svgIcon,
                        measure = productCateogry.objectiveMeasure

                    });
                    await System.Threading.Tasks.Task.Yield();
                }
            }
            // Sorted only after every product is added; List.Sort is not stable, so categories
            // with equal priorities may change order.
            objectives.Sort((x, y) => x.priority.CompareTo(y.priority));
        }
    }
}
