/*
 * Builds a building's display name from nameFormat, which may contain %n for the prefab name, %s
 * for the settlement name, %r for the current recipe name and %i for a per-owner number, with \%
 * giving a literal percent sign. Initialize finds the recipe source and picks the lowest free
 * number among same-named buildings of the same owner. Registration with CustomUpdateManager makes
 * UpdateBuildingName run on each custom update. It rebuilds only when the name is stale or the
 * recipe changed, then writes the uppercased result to building.buildingName. A custom name and
 * the chosen number are saved.
 */
using System;
using System.Text;
using UnityEngine;

namespace ProjectAutomata {
    [SavegameEntityComponent]
    public class BuildingNameGenerator : BuildingBehaviour, ICustomUpdateble {
        public string nameFormat;
        /// <summary>
        /// Once true, rebuilding is skipped until the recipe changes.
        /// </summary>
        public bool nameUpToDate;

        [SavegameSerialized]
        public bool usingCustomName;

        /// <summary>
        /// 0 means no number yet, -1 means the format has no %i, and a positive value is the
        /// assigned, saved number.
        /// </summary>
        [SerializeField]
        [SavegameSerialized]
        private int index = 0;

        private readonly StringBuilder _nameBuilder = new StringBuilder();

        private bool _hasRecipeParameter;
        private RecipeUser _recipeUser;
        private Recipe _recipe;

        #region Lifecycle

        public void OnEnable() => CustomUpdateManager.instance.Register(this);

        #endregion

        #region ICustomUpdateble

        public void CustomUpdate() => this.UpdateBuildingName();

        #endregion

        #region Public methods

        public void Initialize() {
            // %r needs a RecipeUser; without one an error is logged and numbering is skipped, so
            // index keeps its value.
            if (this.nameFormat.Contains("%r")) {
                this._hasRecipeParameter = true;
                this._recipeUser = this.GetComponent<RecipeUser>();
                if (!this._recipeUser) {
                    Debug.LogErrorFormat(
                        "Building prefab '{0}' uses the '%r' parameter without having the {1} component.",
                        this.building.prefab.buildingName, typeof(RecipeUser));
                    return;
                }
            }

            // A number already assigned, e.g. from a savegame, is kept.
            if (this.index > 0) return;

            if (!this.nameFormat.Contains("%i")) {
                this.index = -1;
                return;
            }

            // Collects numbers of buildings with the same owner and a case-insensitively equal
            // prefab name, including this one if it is already listed.
            var list = ListPool<int>.Get();

            foreach (var building in BuildingManager.instance.buildingsList) {
                if (this.building.buildingOwner != building.buildingOwner ||
                    !string.Equals(this.building.prefab.buildingName, building.prefab.buildingName,
                        StringComparison.OrdinalIgnoreCase)) continue;
                var buildingNameGenerator = building.GetComponent<BuildingNameGenerator>();
                if (!buildingNameGenerator) continue;
                list.Add(buildingNameGenerator.index);
            }

            // Takes the first gap after sorting: [0,1,2,4] breaks at i = 2 and yields 3, while
            // [0,1,2] runs to the last element and also yields 3.
            list.Sort();
            int i;
            for (i = 0; i < list.Count - 1; ++i)
                if (list[i + 1] - list[i] > 1)
                    break;

            this.index = list[i] + 1;
            ListPool<int>.Return(list);
            this.UpdateBuildingName();
        }

        public void UpdateBuildingName() {
            if (this.usingCustomName) return;
            // A rebuild is skipped when the name is current, unless a recipe user's current recipe
            // differs from the remembered one.
            if (this.nameUpToDate)
                if (!this._recipeUser || this._recipe == this._recipeUser.currentRecipe)
                    return;

            // Remembered so a later recipe change can be detected.
            if (this._recipeUser) this._recipe = this._recipeUser.currentRecipe;

            // Reuses the same builder, so it is cleared before each build.
            this._nameBuilder.Length = 0;

            int i;
            // Stops one character early so the look-ahead at i + 1 stays in range; a trailing
            // character not consumed here is appended after the loop.
            for (i = 0; i < this.nameFormat.Length - 1; ++i) {
                // \% emits a literal '%' and skips both characters.
                if (this.nameFormat[i] == '\\' && this.nameFormat[i + 1] == '%') {
                    ++i;
                    this._nameBuilder.Append('%');
                } else if (this.nameFormat[i] == '%' && (i == 0 || this.nameFormat[i - 1] != '\\')) {
                    switch (this.nameFormat[++i]) {
                        case 'n':
                            this._nameBuilder.Append(this.building.prefab.buildingName);
                            break;
                        case 's':
                            this._nameBuilder.Append(this.building.settlement.settlementName);
                            break;
                        case 'r':
                            if (this._recipe) this._nameBuilder.Append(this._recipe.name);
                            break;
                        case 'i':
                            if (this.index >= 0) this._nameBuilder.Append(this.index.ToString());
                            break;
                        // An unknown placeholder aborts the build without setting the name or
                        // nameUpToDate, so the attempt repeats on every update.
                        default:
                            --i;
                            return;
                    }
                } else {
                    this._nameBuilder.Append(this.nameFormat[i]);
                }
            }

            // E.g. "AB" ends with i = 1 and appends 'B', but "A%n" ends with i = 3 after consuming
            // the placeholder, so nothing more is appended.
            if (i < this.nameFormat.Length) this._nameBuilder.Append(this.nameFormat[i]);

            this.building.buildingName = this._nameBuilder.ToString().ToUpper();
            this.nameUpToDate = true;
        }

        #endregion


        #region ICustomUpdateble

        /// <summary>
        /// Explicit interface members forwarding to Unity's own properties.
        /// </summary>
        GameObject ICustomUpdateble.gameObject => this.gameObject;

        bool ICustomUpdateble.isActiveAndEnabled => this.isActiveAndEnabled;

        #endregion
    }
}
