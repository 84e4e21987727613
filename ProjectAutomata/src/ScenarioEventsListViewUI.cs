/*
 * Builds the list of world events offered as a new game option and lets the player pick the
 * specific products, buildings or recipes an event's effects should target. OnEnable starts a
 * one-time async pass that turns every static world event asset into an entry, flagging entries
 * whose effects pick one random element. OpenProductSelection opens a tooltip with one tab per
 * effect of the chosen difficulty. Its callbacks read the difficulty option, rebuild the shared
 * filter cache for just that event and list the candidate objects. Clicking an object toggles it
 * in the entry's settings for that difficulty and tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
    public class ScenarioEventsListViewUI : NewGameOptionExpandableViewModel<ScenarioOptionEventData>
    {
        /// <summary>
        /// Shared by GetCategories and GetObjects, and each call clears and refills it, so its
        /// contents only reflect the event and difficulty of the latest call.
        /// </summary>
        private WorldEventFilterCache filterCache = new WorldEventFilterCache();

        /// <summary>
        /// Maps each effect type to the category used as its tab label. Every effect type of an
        /// opened event must have an entry here, because the lookup uses First and throws when none
        /// matches.
        /// </summary>
        public List<WorldEventEffectCat> effectTypeCategories;
        
        /// <summary>
        /// The single category offered for tabs whose effect selects recipes; recipes are not split
        /// by their own categories here.
        /// </summary>
        [GameDataObjectProperty(typeof(DataCategory))]
        public DataCategory recipeCategory;
        /// <summary>
        /// Set once by OnEnable and never reset, so disabling and re-enabling the view does not add
        /// the events a second time.
        /// </summary>
        private System.Threading.Tasks.Task InitializeTask;
        public GenericSelectionTooltip selectionTooltip;

        public ScenarioEventEntry activeEntry;
        public NewGameOption eventDifficultyOption;
        
        
        /// <summary>
        /// Inspector-serializable pairing of an effect type with the data category used for its
        /// selection tab.
        /// </summary>
        [Serializable]
        public struct WorldEventEffectCat
        {
            public WorldEventEffectType type;
            [GameDataObjectProperty(typeof(DataCategory), "worldEventEffectCategory")]
            public DataCategory category;
        }
        
        /// <summary>
        /// One selectable event in the list. The outer settings array is indexed by the difficulty
        /// option's effect value and each inner array by effect tab, holding the objects chosen for
        /// that tab.
        /// </summary>
        public class ScenarioEventEntry
        {
            public UIContent content { get; set; }

            public bool selected { get; set; }
            public bool hasSettings { get; set; }
            public StaticWorldEventData worldEventData { get; set; }

            public string name => content.text;
            public SVGImporter.SVGAsset icon => content.icon;
            public string tooltip => content.tooltip;

            // allocated when selection is activated for an event
            public WorldEventEffectBuildSettings[][] settings;

            public void ToggleSelected()
            {
                selected = !selected;
            }
        }

        /// <summary>
        /// False both before OnEnable has started loading and while the async fill is still
        /// running.
        /// </summary>
        public bool IsInitialized => InitializeTask?.IsCompleted ?? false;

        public bool hasActiveEntry => activeEntry != null;

        public bool hasAdditionalSelections { get; set; }

        public List<ScenarioEventEntry> events
        {
            // Reads and writes the list stored on optionValue, so this view and the option value
            // share one list.
            get => optionValue.events;
            set => optionValue.events = value;
        }

        protected override void Initialize()
        {
            // Starts the option value with an empty list for InitializeEvents to append to.
            events = new List<ScenarioEventEntry>();
        }

        private void OnEnable()
        {
            if (InitializeTask == null)
            {
                // The current list is passed by reference, so entries appear in it one at a time
                // as the task runs.
                InitializeTask = InitializeEvents(events);
            }
        }

        private async System.Threading.Tasks.Task InitializeEvents(List<ScenarioEventEntry> eventEntries)
        {
            // One entry per static world event asset, in the order GetAssets returns them.
            foreach (StaticWorldEventData worldEventData in GameData.instance.GetAssets<StaticWorldEventData>())
            {
                // The outer settings array has three slots, one per difficulty value, and its
                // inner arrays stay null until a selection is made for that difficulty.
                // hasSettings is true when any of the three selection kinds is needed at any
                // difficulty.
                ScenarioEventEntry entry = new ScenarioEventEntry {
                    content = new UIContent(worldEventData.eventName, worldEventData.icon, worldEventData.description),
                    worldEventData = worldEventData,
                    settings = new WorldEventEffectBuildSettings[3][],
                    hasSettings = EventNeedBuildingSelection(worldEventData) || 
                                  EventNeedProductSelection(worldEventData) ||
                                  EventNeedRecipeSelection(worldEventData)
                };
                eventEntries.Add(entry);
                // Yields after every entry so the work is spread over several continuations
                // instead of one blocking loop; IsInitialized stays false until the last one
                // finishes.
                await System.Threading.Tasks.Task.Yield();
            }
        }

        /// <summary>
        /// True when some difficulty has an effect whose type needs products and an effect whose
        /// product filter picks one random element. The two Any checks run independently, so they
        /// may be met by different effects of that difficulty.
        /// </summary>
        public static bool EventNeedProductSelection(StaticWorldEventData worldEvent)
        {
            return worldEvent.GetDifficulties().Any(d => 
                d.effects.Any(e => WorldEventFilterCache.NeedsProducts(e.type)) &&
                d.effects.Any(e => e.productFilter.amount == WorldEventEffectFilterAmount.OneRandomElement));
        }
        
        /// <summary>
        /// Same rule as EventNeedProductSelection, applied to effect types that need buildings and
        /// to the building filter.
        /// </summary>
        public static bool EventNeedBuildingSelection(StaticWorldEventData worldEvent)
        {
            return worldEvent.GetDifficulties().Any(d =>
                d.effects.Any(e => WorldEventFilterCache.NeedsBuildings(e.type)) &&
                d.effects.Any(e => e.buildingFilter.amount == WorldEventEffectFilterAmount.OneRandomElement));
        }
        
        /// <summary>
        /// Same rule as EventNeedProductSelection, applied to effect types that need recipes and to
        /// the recipe filter.
        /// </summary>
        public static bool EventNeedRecipeSelection(StaticWorldEventData worldEvent)
        {
            return worldEvent.GetDifficulties().Any(d =>
                d.effects.Any(e => WorldEventFilterCache.NeedsRecipes(e.type)) &&
                d.effects.Any(e => e.recipeFilter.amount == WorldEventEffectFilterAmount.OneRandomElement));
        }

        public void OpenProductSelection(ScenarioEventEntry entry, object anchor)
        {
            StaticWorldEventData worldEvent = entry.worldEventData;
            // Captured by the toggle callback below, which always writes into this difficulty's
            // slot; the other callbacks read the option again each time they run. It indexes the
            // three-slot settings array, so only 0 to 2 are valid.
            int choosenDifficulty = valueRepository.GetOptionValue<WorldEventDifficultyValue>(eventDifficultyOption.id).effect;

            selectionTooltip.Open(
                (p, tab) =>
                {
                    // Called with tab + 1 before settings[difficulty][tab] is indexed, so the
                    // inner array must reach at least that length.
                    Utils.InitializeOrResize(ref entry.settings[choosenDifficulty], tab + 1, true);

                    // Each branch creates the list on first use, then toggles: Remove returns
                    // false when the object was absent, and only then is it added. Clicking a
                    // product twice thus adds it and then takes it out again.
                    if (p is ProductDefinition productDefinition)
                    {
                        entry.settings[choosenDifficulty][tab].products =
                            entry.settings[choosenDifficulty][tab].products ?? new List<ProductDefinition>();
                        if (!entry.settings[choosenDifficulty][tab].products.Remove(productDefinition))
                        {
                            entry.settings[choosenDifficulty][tab].products.Add(productDefinition);
                        }
                    }
                    else if (p is Building building)
                    {
                        entry.settings[choosenDifficulty][tab].buildings =
                            entry.settings[choosenDifficulty][tab].buildings ?? new List<Building>();
                        if (!entry.settings[choosenDifficulty][tab].buildings.Remove(building))
                        {
                            entry.settings[choosenDifficulty][tab].buildings.Add(building);
                        }
                    }
                    else if (p is Recipe recipe)
                    {
                        entry.settings[choosenDifficulty][tab].recipes =
                            entry.settings[choosenDifficulty][tab].recipes ?? new List<Recipe>();
                        if (!entry.settings[choosenDifficulty][tab].recipes.Remove(recipe))
                        {
                            entry.settings[choosenDifficulty][tab].recipes.Add(recipe);
                        }
                    }
                },
                (RectTransform)anchor,
                worldEvent.GetDifficulty(choosenDifficulty).effects.Select(
                    e => effectTypeCategories.First(c => c.type == e.type).category).ToList(),
                (c, tab) => GetObjects(worldEvent, tab, c),
                t => GetCategories(worldEvent, t),
                GetObjName,
                (obj, tab) => GetObjEnabled(entry, tab, obj),
                GetIcon
            );
        }

        /// <summary>
        /// Returns the categories to browse in one tab. Tabs beyond the easy difficulty's effect
        /// count get an empty list; otherwise the filter cache is rebuilt for this event alone at
        /// the current difficulty, and the first of building, product and recipe selection that
        /// applies decides the answer.
        /// </summary>
        private List<DataCategory> GetCategories(StaticWorldEventData e, int tab)
        {
            if (tab >= e.easy.effects.Count)
            {
                return new List<DataCategory>();
            }
            
            int difficulty = valueRepository.GetOptionValue<WorldEventDifficultyValue>(eventDifficultyOption.id).effect;

            filterCache.Clear();
            filterCache.Initialize(new[]{e}, new DynamicWorldEventData[0], difficulty);

            WorldEventDataDifficulty dataDifficulty = e.GetDifficulty(difficulty);
            
            // Candidates are grouped by top-level category with duplicates removed, e.g. three
            // buildings under two top-level categories give two categories.
            if (WorldEventFilterCache.NeedsBuildings(dataDifficulty.effects[tab].type) &&
                dataDifficulty.effects[tab].buildingFilter.amount == WorldEventEffectFilterAmount.OneRandomElement)
            {
                return filterCache[dataDifficulty.effects[tab].buildingFilter].Cast<Building>()
                    .Select(b => b.category.TopLevelCategory()).Distinct().ToList();
            }

            if (WorldEventFilterCache.NeedsProducts(dataDifficulty.effects[tab].type) &&
                dataDifficulty.effects[tab].productFilter.amount == WorldEventEffectFilterAmount.OneRandomElement)
            {
                return filterCache[dataDifficulty.effects[tab].productFilter].Cast<ProductDefinition>()
                    .Select(b => b.category.TopLevelCategory()).Distinct().ToList();
            }
            
            if (WorldEventFilterCache.NeedsRecipes(dataDifficulty.effects[tab].type) &&
                dataDifficulty.effects[tab].recipeFilter.amount == WorldEventEffectFilterAmount.OneRandomElement)
            {
                // Recipes always come under the single recipeCategory.
                return new List<DataCategory>{recipeCategory};
            }
            
            // Effects that pick no single random element have nothing to choose.
            return new List<DataCategory>();
        }

        /// <summary>
        /// Lists the candidates of one tab within a category, rebuilding the filter cache the same
        /// way as GetCategories. Effects are indexed by tab without a bound check here, so tab must
        /// be below the chosen difficulty's effect count.
        /// </summary>
        private List<object> GetObjects(StaticWorldEventData e, int tab, DataCategory dataCategory)
        {
            int difficulty = valueRepository.GetOptionValue<WorldEventDifficultyValue>(eventDifficultyOption.id).effect;
            
            filterCache.Clear();
            filterCache.Initialize(new[]{e}, new DynamicWorldEventData[0], difficulty);

            WorldEventDataDifficulty dataDifficulty = e.GetDifficulty(difficulty);
            
            if (WorldEventFilterCache.NeedsBuildings(dataDifficulty.effects[tab].type) &&
                dataDifficulty.effects[tab].buildingFilter.amount == WorldEventEffectFilterAmount.OneRandomElement)
            {
                // Keeps only objects inside dataCategory, which may be a top-level category
                // returned by GetCategories.
                return filterCache[dataDifficulty.effects[tab].buildingFilter]
                    .Where(b => ((Building)b).category.IsInCategory(dataCategory)).ToList();
            }

            if (WorldEventFilterCache.NeedsProducts(dataDifficulty.effects[tab].type) && 
                dataDifficulty.effects[tab].productFilter.amount == WorldEventEffectFilterAmount.OneRandomElement)
            {
                return filterCache[dataDifficulty.effects[tab].productFilter]
                    .Where(p => ((ProductDefinition)p).category.IsInCategory(dataCategory)).ToList();
            }
            
            if (WorldEventFilterCache.NeedsRecipes(dataDifficulty.effects[tab].type) &&
                dataDifficulty.effects[tab].recipeFilter.amount == WorldEventEffectFilterAmount.OneRandomElement)
            {
                // Recipe candidates are returned whole, without filtering by dataCategory.
                return filterCache[dataDifficulty.effects[tab].recipeFilter];
            }
            
            return new List<object>();
        }

        /// <summary>
        /// Display name for a candidate. A recipe with required modules lists their building names
        /// after its title, e.g. a recipe titled Bread with modules Oven and Mill shows as Bread
        /// (Oven,Mill); other objects fall back to ToString.
        /// </summary>
        string GetObjName(object obj)
        {
            if (obj is ProductDefinition productDefinition)
            {
                return productDefinition.productName;
            }
            if (obj is Building building)
            {
                return building.buildingName;
            }
            if (obj is Recipe recipe)
            {
                if (recipe.requiredModules.Length > 0)
                {
                    return $"{((Recipe)obj).Title} ({string.Join(",", recipe.requiredModules.Select(m => m.buildingName))})";
                }
                return ((Recipe)obj).Title;
            }
            return obj.ToString();
        }

        /// <summary>
        /// Icon for a candidate, or null for anything other than a product, building or recipe.
        /// </summary>
        SVGImporter.SVGAsset GetIcon(object obj)
        {
            if (obj is ProductDefinition productDefinition)
            {
                return productDefinition.svgIcon;
            }
            if (obj is Building building)
            {
                return (ThemedAsset<SVGImporter.SVGAsset>)building.svgIcon;
            }
            if (obj is Recipe recipe)
            {
                return recipe.SvgIcon;
            }

            return null;
        }

        /// <summary>
        /// Tells whether obj is already chosen in this tab. It is false when nothing was chosen yet
        /// for the current difficulty, when the tab lies beyond the inner array, or when that tab's
        /// list for obj's kind is still null.
        /// </summary>
        bool GetObjEnabled(ScenarioEventEntry entry, int tab, object obj)
        {
            int choosenDifficulty = valueRepository.GetOptionValue<WorldEventDifficultyValue>(eventDifficultyOption.id).effect;
            if (entry.settings[choosenDifficulty] == null || tab >= entry.settings[choosenDifficulty].Length)
                return false;
            
            if (obj is ProductDefinition p)
                return entry.settings[choosenDifficulty]?[tab].products?.Contains(p) ?? false;
            if (obj is Building b)
                return entry.settings[choosenDifficulty]?[tab].buildings?.Contains(b) ?? false;
            if (obj is Recipe r)
                return entry.settings[choosenDifficulty]?[tab].recipes?.Contains(r) ?? false;
            
            return false;
        }
    }
}
