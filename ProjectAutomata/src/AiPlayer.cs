/*
 * Runs an AI-controlled player. Create instantiates it from a prefab, gives it an id, records the
 * constructor arguments for savegames and registers the actor. Initialize then creates or restores
 * the brain instance, and TakeTurn, Tick and GetState all forward to that instance, so Initialize
 * must run before any of them. Owned regions are kept in a saved list that is mirrored into the
 * zone manager, and an event is raised after each change. HatesProduct walks recipe chains against
 * the personality's hated building categories. A difficulty override is built lazily from the
 * preset values that match difficultyPreset.
 */
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityObject]
    public class AiPlayer : Player
    {
        [SerializeField]
        private AiPlayerPersonality _personality;
        /// <summary>
        /// Brain definition handed to the brain instance in Initialize; only the instance field is
        /// marked for saving.
        /// </summary>
        [GameDataObjectProperty(typeof(AiPlayerBrain), null)]
        public AiPlayerBrain brain;

        public Preset difficultyPreset;

        /// <summary>
        /// Null on a new game until Initialize creates it; on load it is filled from the savegame.
        /// </summary>
        [SavegameSerialized] private AiPlayerBrainInstance _brainInstance;

        [SavegameSerialized]
        private List<Region> _ownedRegions = new List<Region>();

        /// <summary>
        /// Cache for TryGetDifficultyParametersOverride; not saved, so it is rebuilt on the first
        /// request after a load.
        /// </summary>
        private DifficultyParameters _customDifficultyParameters;
        /// <summary>
        /// Stored inverted, so the default value false means the AI has initiative.
        /// </summary>
        [SavegameSerialized]
        private bool _noInitiative;
        
        private LazyComponentRef<RepurposingAgent> _repurposing;

        public AiPlayerPersonality personality => _personality;

        public AiPlayerBuildingQueue buildingQueue => Get<AiPlayerBuildingQueue>();

        public AiPlayerZoneManager zones => Get<AiPlayerZoneManager>();

        public ReadOnlyList<Region> ownedRegions => new ReadOnlyList<Region>(_ownedRegions);
        
        public bool hasInitiative
        {
            get => !_noInitiative;
            set => _noInitiative = !value;
        }

        public RepurposingAgent repurposing => _repurposing.Get(this);

        public event Action<Region> regionAdded;
        public event Action<Region> regionRemoved;

        [SavegameEntityConstructor]
        public static AiPlayer Create(AiPlayer prefab, AiPlayerPersonality personality, string name, SerializableVector3 color, int id = -1)
        {
            // A non-negative id, such as one passed back in on load, is kept; the default -1 asks
            // the ActorManager for a fresh one.
            id = id >= 0 ? id : ActorManager.instance.GetUniqueActorId();

            AiPlayer res = Instantiate(prefab);
            res.id = id;
            res.actorName = name;
            res._personality = personality;
            res._color = new Color(color.x, color.y, color.z);

            // Mirrors Create's parameters in order, with prefab and personality as prefab
            // identifiers and the resolved id in place of -1, so rebuilding from these values
            // keeps the same id.
            res._constructorParameters = new object[] {
                SavegamePrefabIdentifier.Create(prefab),
                SavegamePrefabIdentifier.Create(personality),
                res.actorName,
                color,
                id
            };

            ActorManager.instance.RegisterActor(res);
            
            return res;
        }

        public void Initialize(bool isLoadedFromSavegame)
        {
            // Only a new game needs a fresh brain instance; on load the saved one is reused and
            // told so through the flag.
            if (!isLoadedFromSavegame)
            {
                _brainInstance = new AiPlayerBrainInstance();
            }
            
            _brainInstance.Initialize(this, brain, isLoadedFromSavegame);
        }

        public AiPlayerBrainState GetState()
        {
            return _brainInstance.state;
        }

        public T GetState<T>() where T : AiPlayerBrainState
        {
            return (T) GetState();
        }

        public void TakeTurn()
        {
            _brainInstance.TakeTurn();
        }

        public AiPlayerTurnResult Tick()
        {
            return _brainInstance.Tick();
        }

        // This function is not doing any real calculation of the best
        // region for AIs to start from, I can add that as an improvement
        // in the future if it's needed.
        public void SetStartingRegion(Region region)
        {
            Debug.Log($"{this} chose '{region.settlement.settlementName}' as starting region.");
            buildingQueue.BuildHq(region);
        }

        /// <summary>
        /// Updates the saved list, then the zone manager, then listeners, so handlers already see
        /// the region in ownedRegions.
        /// </summary>
        public void AddRegion(Region region)
        {
            _ownedRegions.Add(region);
            zones.AddRegion(region);
            
            regionAdded?.Invoke(region);
        }

        public void RemoveRegion(Region region)
        {
            // List.Remove drops only the first match and does nothing if the region is absent, but
            // the zone manager and the event are still called.
            _ownedRegions.Remove(region);
            zones.RemoveRegion(region);
            
            regionRemoved?.Invoke(region);
        }

        public BehaviourTreeAiPlayerBrainState GetBehaviourTreeState()
        {
            // Needs a BehaviorTree on the same object whose "state" variable holds a
            // BehaviourTreeAiPlayerBrainState, or the cast throws.
            return (BehaviourTreeAiPlayerBrainState) GetComponent<BehaviorTree>().GetVariable("state").GetValue();
        }

        public bool HatesProduct(ProductDefinition product)
        {
            // No hated categories means nothing can be hated, which also ends the recursion at
            // once.
            if (personality.hatedBuildings.Count == 0)
            {
                return false;
            }

            ReadOnlyList<Building> origins = RecipeDatabase.instance.GetOriginsOfProduct(product);
            if (origins.count == 0)
            {
                return false;
            }

            // Only the first origin building is checked.
            if (origins[0].category.IsInAnyCategory(personality.hatedBuildings))
            {
                return true;
            }

            ReadOnlyList<Recipe> mainRecipes = RecipeDatabase.instance.GetRecipes(product);
            if (mainRecipes.count == 0)
            {
                return false;
            }

            // Recursion follows only the first recipe; e.g. if the product's own origin is not
            // hated but one ingredient's first origin is, that inner call returns true and so does
            // this one.
            foreach (Product ingredient in mainRecipes[0].ingredients.entries)
            {
                if (HatesProduct(ingredient.definition))
                {
                    return true;
                }
            }

            return false;
        }

        private DifficultyParameters GetCustomDifficultyParameters()
        {
            // Option id to (option, value index) for the chosen preset; if two preset values share
            // an option id, the later one wins.
            Dictionary<string, KeyValuePair<INewGameOptionIndexable, int>> idToOption = new Dictionary<string, KeyValuePair<INewGameOptionIndexable, int>>();
            foreach (PresetValue presetValue in GameData.instance.GetAssetsRO(typeof(PresetValue)))
            {
                // Skip Non Related Option
                if (presetValue.preset != difficultyPreset)
                {
                    continue;
                }

                NewGameOptionIndexable option = presetValue.option;

                idToOption[option.id] = new KeyValuePair<INewGameOptionIndexable, int>(option, presetValue.valueIndex);
            }

            try
            {
                // A missing "dispatch", "prices" or "upkeep" entry throws KeyNotFoundException,
                // and a value not boxed as float throws InvalidCastException; either way the
                // global difficulty is returned.
                return new DifficultyParameters
                {
                    dispatch = GetOptionValue<float>(idToOption["dispatch"]),
                    prices = GetOptionValue<float>(idToOption["prices"]),
                    upkeep = GetOptionValue<float>(idToOption["upkeep"]) 
                };
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return GameParametersManager.instance.difficulty;
            }
        }

        private T GetOptionValue<T>(KeyValuePair<INewGameOptionIndexable, int> kv)
        {
            // Unboxing cast, so the stored object must be exactly a boxed T; a boxed double read
            // as float throws.
            return (T)kv.Key.GetObjectValue(kv.Value);
        }

        public override bool TryGetDifficultyParametersOverride(out DifficultyParameters difficultyParametersOverride)
        {
            // A null result is not cached, so it is computed again on the next call.
            if (_customDifficultyParameters == null)
            {
                _customDifficultyParameters = GetCustomDifficultyParameters();
            }

            difficultyParametersOverride = _customDifficultyParameters;
            
            return difficultyParametersOverride != null;
        }

        protected override void OnDestroy()
        {
            // Disposes the brain before the base actor teardown runs.
            _brainInstance.Dispose();
            
            base.OnDestroy();
        }
    }
}
