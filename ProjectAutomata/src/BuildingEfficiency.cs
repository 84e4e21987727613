/*
 * Holds a building's selectable efficiency level as an index into two parallel tables, one of
 * production multipliers and one of upkeep multipliers. Effective efficiency is the table value
 * times the owner's production efficiency modifier, recomputed on each read. SetEfficiencyIndex
 * checks the tech-tree unlock for the index, stores it, raises onEfficiencyChanged with the old
 * and new values and refreshes the icon. OnCreated applies the initial index and, for the active
 * player's buildings, creates an icon and subscribes to world-event changes so it stays current.
 * OnDestroy removes those subscriptions.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata {
    [SavegameEntityComponent]
    public class BuildingEfficiency : BuildingBehaviour, IBuildingEfficiency, IBuildingCreatedCallbackReceiver,
        ICopyableSettings {
        private LazyComponentRef<Upkeep> _upkeep;
        private LazyComponentRef<RecipeUser> _recipeUser;

        /// <summary>
        /// Seven production levels where index 3 is 1x; indices must stay aligned with
        /// upkeepModifierValues and unlocks.
        /// </summary>
        [FormerlySerializedAs("efficiencyModifierValues")]
        public float[] basicEfficiencyModifierValues = { 0.25f, 0.5f, 0.75f, 1f, 1.25f, 1.5f, 2f };

        /// <summary>
        /// Parallel to the production table: e.g. index 4 pairs 1.25x production with 1x upkeep,
        /// and index 6 pairs 2x with 2x.
        /// </summary>
        public float[] upkeepModifierValues = { 0f, 0.4f, 0.6f, 0.8f, 1f, 1.5f, 2f };

        /// <summary>
        /// unlocks[i] gates efficiency index i; indices past the end of the array, or with a null
        /// entry, need no unlock.
        /// </summary>
        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public TechTreeUnlock[] unlocks;

        /// <summary>
        /// Index 4 means 1.25x production at 1x upkeep with the default tables.
        /// </summary>
        public int initialEfficiencyIndex = 4;

        public EfficiencyIcon efficiencyIconPrefab;

        private EfficiencyIcon _efficiencyIcon;

        public event Action<BuildingEfficiency, float /* oldProductionEfficiency */,
            float /* newProductionEfficiency */> onEfficiencyChanged;

        #region IBuildingEfficiency

        /// <summary>
        /// Persisted with the savegame; the default 0 is normally replaced by
        /// initialEfficiencyIndex in OnCreated.
        /// </summary>
        [SavegameSerialized]
        private int _efficiencyIndex = 0;

        public int efficiencyIndex => this._efficiencyIndex;

        private float _efficiencyMultiplier = 1f;

        /// <summary>
        /// Recomputes from the owner's modifiers on every read and stores the result in the field,
        /// which is not read back anywhere else.
        /// </summary>
        public float efficiencyMultiplier {
            get {
                this._efficiencyMultiplier = this.CalculateEfficiencyMultiplier();
                return this._efficiencyMultiplier;
            }
        }

        /// <summary>
        /// E.g. index 4 (1.25) with an owner modifier of 0.8 gives 1.0.
        /// </summary>
        public float efficiency {
            get {
                this._efficiencyMultiplier = this.CalculateEfficiencyMultiplier();
                return this.basicEfficiencyModifierValues[this._efficiencyIndex] * this._efficiencyMultiplier;
            }
        }

        private void UpdateEfficiencyIcon() {
            if (!this._efficiencyIcon) return;
            this._efficiencyIcon.efficiency = this.efficiency;
        }

        /// <summary>
        /// Unlike efficiency, this uses only the table value, with no owner modifier applied.
        /// </summary>
        public float upkeepModifier => this.upkeepModifierValues[this._efficiencyIndex];

        private Upkeep upkeep => this._upkeep.Get(this);

        private RecipeUser recipeUser => this._recipeUser.Get(this);

        /// <summary>
        /// Falls back to 1 when the building reference is missing.
        /// </summary>
        private float CalculateEfficiencyMultiplier() {
            return this.building ? this.building.buildingOwner.modifiers.GetProductionEfficiencyModifier(this.building) : 1;
        }

        /// <summary>
        /// Indices past the end of the table return 0 instead of throwing.
        /// </summary>
        public float GetBasicEfficiencyAtIndex(int index) {
            return index > this.basicEfficiencyModifierValues.Length - 1 ? 0 : this.basicEfficiencyModifierValues[index];
        }

        /// <summary>
        /// A rejected index returns false and raises no event. The old efficiency is captured
        /// before the index changes so listeners receive both values.
        /// </summary>
        public bool SetEfficiencyIndex(int efficiencyIndex) {
            if (!this.CanSetEfficiencyModifier(efficiencyIndex)) return false;

            var oldProductionEfficiency = this.efficiency;
            this._efficiencyIndex = efficiencyIndex;
            this.onEfficiencyChanged?.Invoke(this, oldProductionEfficiency, this.efficiency);
            this.UpdateEfficiencyIcon();
            return true;
        }

        /// <summary>
        /// E.g. with 5 unlocks, index 6 is always allowed; otherwise the owner's ITechTreeAgent
        /// decides, and an owner without one is refused.
        /// </summary>
        public bool CanSetEfficiencyModifier(int efficiencyIndex) {
            if (efficiencyIndex >= this.unlocks.Length) return true;
            var unlock = this.unlocks[efficiencyIndex];
            if (!unlock) return true;
            var techTreeAgent = this.building.GetOwner().Get<ITechTreeAgent>();
            return techTreeAgent?.IsUnlocked(unlock) ?? false;
        }

        /// <summary>
        /// Base monthly upkeep times the difficulty and actor modifiers times the table value; e.g.
        /// 100 × 1 × 1.5 at index 5 gives 150. Without an Upkeep component the result is 0.
        /// </summary>
        public float GetUpkeepForIndex(int index) {
            if (!this.upkeep) return 0;

            var modifierType = UpkeepModifierType.DIFFICULTY | UpkeepModifierType.ACTOR_MODIFIERS;
            return this.upkeep.totalMonthlyUpkeepWithoutModifiers * this.upkeep.GetUpkeepModifier(modifierType) *
                   this.upkeepModifierValues[index];
        }

        /// <summary>
        /// Recipe days divided by the actor speed modifier and by the production table value; e.g.
        /// 10 days, speed 1, index 6 (2x) gives 5. Without a recipe user or current recipe it
        /// returns infinity.
        /// </summary>
        public float GetProductionTimeFor(int index) {
            if (!this.recipeUser) return float.PositiveInfinity;
            var recipe = this.recipeUser.currentRecipe;
            if (!recipe) return float.PositiveInfinity;

            var modifierType = ProductionSpeedModifierType.ACTOR_MODIFIERS;
            return recipe.gameDays / this.recipeUser.GetProductionSpeedModifier(modifierType) /
                   this.basicEfficiencyModifierValues[index];
        }

        #endregion

        #region IBuildingCreatedCallbackReceiver

        public void OnCreated(Building building) {
            // Only the active player's buildings get an icon and world-event subscriptions at
            // creation.
            if (this.building.GetOwner() == Player.activeActor) {
                this.InitializeEfficiencyIcon(building);
                Player.activeActor.worldEvents.eventActivated += this.OnWorldEventActivated;
                Player.activeActor.worldEvents.eventEnded += this.OnWorldEventEnded;
                WorldEventManager.instance.effectsReAppliedAfterLoadingSavegame += this.OnWorldEventEffectsReApplied;
            }

            // Applied for every owner; if the index is locked, SetEfficiencyIndex refuses and the
            // index keeps its current value.
            this.SetEfficiencyIndex(this.initialEfficiencyIndex);
            this.building.onOwnerChanged += this.OnOwnerChanged;
        }

        private void OnOwnerChanged(IActorOwned obj, IActor oldOwner, IActor newOwner) {
            // A building taken over by the active player gets an icon here; the world-event
            // subscriptions are made only in OnCreated.
            if (newOwner == Player.activeActor) this.InitializeEfficiencyIcon(this.building);
        }

        /// <summary>
        /// Unsubscribing handlers that were never added does nothing in C#, so this is correct for
        /// buildings of any owner.
        /// </summary>
        private void OnDestroy() {
            this.building.onOwnerChanged -= this.OnOwnerChanged;
            if (Player.activeActor != null) {
                Player.activeActor.worldEvents.eventActivated -= this.OnWorldEventActivated;
                Player.activeActor.worldEvents.eventEnded -= this.OnWorldEventEnded;
            }

            if(WorldEventManager.instance != null) WorldEventManager.instance.effectsReAppliedAfterLoadingSavegame -= this.OnWorldEventEffectsReApplied;

            // The icon is handed back to the manager together with its prefab rather than
            // destroyed directly.
            if (this._efficiencyIcon)
                ObjectIconManager.instance.DestroyIcon(this._efficiencyIcon, this.efficiencyIconPrefab);
        }

        /// <summary>
        /// Attaches a new icon to the building's game object under the "Buildings" group, then
        /// pushes the current efficiency into it.
        /// </summary>
        private void InitializeEfficiencyIcon(Building building) {
            this._efficiencyIcon = ObjectIconManager.instance.CreateAndRegisterIcon(this.efficiencyIconPrefab,
                building.gameObject, "Buildings");
            this.UpdateEfficiencyIcon();
        }

        private void OnWorldEventActivated(WorldEventBase obj) => this.UpdateEfficiencyIcon();

        private void OnWorldEventEnded(WorldEventBase obj) => this.UpdateEfficiencyIcon();

        private void OnWorldEventEffectsReApplied() {
            // Only icons of the active player's buildings are refreshed after savegame effects are
            // reapplied.
            if (this.building.GetOwner() != Player.activeActor) return;
            this.UpdateEfficiencyIcon();
        }

        #endregion

        #region ICopyableSettings

        /// <summary>
        /// Goes through SetEfficiencyIndex, so the target's unlock check still applies; a target
        /// that is not a BuildingEfficiency throws InvalidCastException.
        /// </summary>
        public void WriteMySettingsTo(object other) {
            ((BuildingEfficiency)other).SetEfficiencyIndex(this._efficiencyIndex);
        }

        #endregion
    }
}
