/*
 * Supplies read-only values for a building's production panel: output, storage, production time,
 * pollution, upkeep, modules and efficiency. Each property resolves its component from the
 * building through a lazy reference whenever it is read. When the building or the component is
 * missing, the properties fall back to 0, empty or null strings, or infinity. AddModule starts
 * module placement, hides the panel's window and highlights the building.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class RecipeUserUIView : BuildingPanelModuleViewModel {
        /// <summary>
        /// The efficiency text colour is picked from these by the efficiency multiplier.
        /// </summary>
        private readonly Color _efficiencyNormalColor = new Color(200 / 255f, 124 / 255f, 13 / 255f);
        private readonly Color _efficiencyNegativeColor = new Color(0.8014706f, 0.04714533f, 0.04714533f);
        private readonly Color _efficiencyPositiveColor = new Color(38 / 255f, 191 / 255f, 73 / 255f);//26bf49

        private LazyComponentRef<RecipeUser> _recipeUser;
        private LazyComponentRef<Upkeep> _upkeep;
        private LazyComponentRef<PolluterBuilding> _polluter;
        private LazyComponentRef<BuildingEfficiency> _efficiency;

        public RecipeUser recipeUser => building ? _recipeUser.Get(building) : null;

        public int lastMonthProduction => !recipeUser ? 0 : recipeUser.producedLastMonth;

        public int lifetimeProduction => !recipeUser ? 0 : recipeUser.totalProduced;

        /// <summary>
        /// Null rather than "0" when there is no recipe user.
        /// </summary>
        public string averageProduction => recipeUser?.currentProducedAverage.currentAverage.ToString("0.##");

        public string pollutionGenerated {
            get {
                // "0" when there is no building or when IsStateFlagSet returns false for the
                // combined enabled, requirements-met and working flags.
                if (!building
                    || !building.IsStateFlagSet(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet |
                                                BuildingStateFlags.IsWorking)) {
                    return 0.ToString();
                }
                // The amount is scaled by 100 and shown with one optional decimal: 0.125 gives
                // "12.5", 0.5 gives "50".
                float pollutionAmt = (_polluter.Get(building)?.pollutionAmount ?? 0) * 100f;
                return string.Format("{0:0.#}", pollutionAmt);
            }
        }

        public string upkeep {
            get {
                Upkeep upkeep = building ? _upkeep.Get(building) : null;
                if (!upkeep) {
                    return string.Empty;
                }
                return Currency.ToString(upkeep.totalActiveMonthlyUpkeep);
            }
        }

        public Product currentOutput => recipeUser?.currentOutput;

        public ProductDefinition currentOutputDefinition => currentOutput?.definition;

        public List<Product> currentOutputs => recipeUser?.currentRecipe?.result.entries;

        /// <summary>
        /// A null list makes the lifted comparison false.
        /// </summary>
        public bool hasMultipleOutputs => currentOutputs?.Count > 1;

        public int productsInStorage {
            get {
                if (!recipeUser) {
                    return 0;
                }
                // Needs a current output whenever a recipe user exists.
                return recipeUser.productStorage.Count(currentOutput.definition);
            }
        }

        /// <summary>
        /// Infinite without a recipe user, which also sets infiniteProductionTime.
        /// </summary>
        private float productionTime => recipeUser?.GetFinalProductionTime(ProductionSpeedModifierType.ALL) ?? float.PositiveInfinity;

        public string formattedProductionTime => productionTime.ToString("0.##");

        public bool infiniteProductionTime => float.IsInfinity(productionTime);

        public SVGImporter.SVGAsset recipeIcon => currentOutput?.definition.svgIcon;

        public ModuleOwner moduleOwner => building?.moduleOwner;

        public int moduleCount => moduleOwner ? moduleOwner.moduleCount : 0;

        public int maxModuleCount => moduleOwner ? moduleOwner.maxModuleCount : 0;

        public string moduleCost {
            get {
                if (!moduleOwner) {
                    return string.Empty;
                }
                return Currency.ToString(moduleOwner.modulePrefab.baseCost);
            }
        }

        /// <summary>
        /// Needs a panel, player ownership, a module owner and permission to build modules.
        /// </summary>
        public bool canAddModule => buildingPanel && buildingPanel.buildingOwnedByPlayer && moduleOwner && moduleOwner.canBuildModules;

        /// <summary>
        /// The component converts to bool, so this is true only when the building has a
        /// BuildingEfficiency.
        /// </summary>
        public bool hasEfficiencySlider => building ? _efficiency.Get(building) : false;

        public string efficiencyPercentage {
            get {
                if (building) {
                    // Floored: 0.876 gives 87.6, shown as "87%". Expects an efficiency component
                    // whenever a building exists.
                    return Mathf.FloorToInt(_efficiency.Get(building).efficiency * 100f) + "%";
                }
                return "0%";
            }
        }
        public Color efficiencyTextColor {
            get {
                if (!building) {
                    return _efficiencyNormalColor;
                }
                // Above 1 picks the positive colour, below 1 the negative one, and exactly 1 the
                // normal one.
                float val = _efficiency.Get(building).efficiencyMultiplier;
                if (val > 1f) {
                    return _efficiencyPositiveColor;
                }
                if (val < 1f) {
                    return _efficiencyNegativeColor;
                }
                return _efficiencyNormalColor;
            }
        }

        /// <summary>
        /// Expects a building with a module owner, as canAddModule requires, because the outline
        /// lookup reads moduleOwner directly.
        /// </summary>
        public void AddModule()
        {
            moduleOwner?.StartBuildNode();
            buildingPanel?.window?.HideTillBuildModeDisabled();
            BuildingOutline outline = moduleOwner.GetComponent<BuildingOutline>();
            if (outline) {
                outline.ToggleHighlight(true);
            }
        }
    }
}
