/*
 * Tracks how much of each target product the buildings of an event's actor have produced while
 * product-generation objectives are active, and completes events whose targets are all met.
 * InitializeEventState and CleanupEventState add and remove per-event GenerationData keyed by
 * DyanmicWorldEventId. Each such change rebuilds the set of products that some objective filters
 * for. ProductProduced skips untracked products, credits matching targets with capped counts, then
 * checks every associated event. For savegames the dictionary is flattened into parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class WorldEventObjectiveCheckerProductGeneration : WorldEventObjectiveCheckerBase
    {
        /// <summary>
        /// Holds every product definition matched by at least one active objective, so that
        /// ProductProduced can reject other products with a single lookup.
        /// </summary>
        private HashSet<ProductDefinition> _trackedProduts = new HashSet<ProductDefinition>();
        private Dictionary<DyanmicWorldEventId, GenerationData> _generationData = new Dictionary<DyanmicWorldEventId, GenerationData>();

        /// <summary>
        /// Parallel lists: entry i of _serializedIds is the key for entry i of _serializedData.
        /// </summary>
        [SavegameSerialized] private List<DyanmicWorldEventId> _serializedIds;
        [SavegameSerialized] private List<GenerationData> _serializedData;

        public override Type GetSupportedEventObjectiveType()
        {
            return typeof(ProductGenerationDynamicEventObjective);
        }

        public override void InitializeChecker(bool isLoadedFromSavegame)
        {
            // Only the active player's buildings are hooked. Buildings added later get the handler
            // through BuildingAdded.
            Player.activeActor.buildings.onBuildingAdded += BuildingAdded;
            Player.activeActor.buildings.onBuildingRemoved += BuildingRemoved;

            foreach (var recipeUser in Player.activeActor.buildings.recipeUsers)
            {
                recipeUser.onProductProduced += ProductProduced;
            }

            UpdateTrackedProducts();
        }

        protected override void CleanupEventState(DynamicWorldEvent dynamicEvent)
        {
            _generationData.Remove(new DyanmicWorldEventId(dynamicEvent));
            UpdateTrackedProducts();
        }

        protected override void InitializeEventState(DynamicWorldEvent dynamicEvent)
        {
            DyanmicWorldEventId id = new DyanmicWorldEventId(dynamicEvent);
            // An id that is already present keeps its progress, so initialising the same event
            // again does not reset its counts.
            if (!_generationData.ContainsKey(id))
            {
                // Creates one counter per product target, each starting at 0 and indexed in step
                // with productTargets.
                GenerationData data = new GenerationData
                {
                    objective = dynamicEvent.GetObjective<ProductGenerationDynamicEventObjective>(),
                    generatedProduct = new int[dynamicEvent.GetObjective<ProductGenerationDynamicEventObjective>().productTargets.Length]
                };

                _generationData.Add(id, data);
            }

            UpdateTrackedProducts();
        }

        /// <summary>
        /// Makes one FilterProduct call per product and event pair at most. The inner break stops
        /// at the first objective that accepts a product.
        /// </summary>
        private void UpdateTrackedProducts()
        {
            _trackedProduts.Clear();
            foreach (ProductDefinition productDefinition in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
            {
                foreach (var pair in _generationData)
                {
                    if (pair.Value.objective.FilterProduct(productDefinition, out _))
                    {
                        _trackedProduts.Add(productDefinition);
                        break;
                    }
                }
            }
        }

        public int GetGeneratedProduct(DynamicWorldEvent dynEvent, ObjectiveProductTarget target)
        {
            if (_generationData.TryGetValue(new DyanmicWorldEventId(dynEvent), out GenerationData data))
            {
                // Targets are matched with Array.IndexOf, so through Equals on
                // ObjectiveProductTarget. An unknown event or target reads as 0.
                int targetIdx = Array.IndexOf(data.objective.productTargets, target);
                if (targetIdx >= 0) 
                {
                    return data.generatedProduct[targetIdx];
                }
            }

            return 0;
        }

        private void ProductProduced(Building building, ProductDefinition product, int amount)
        {
            if (_trackedProduts.Contains(product))
            {
                bool anyChanges = false;
                foreach (var pair in _generationData)
                {
                    // Only events whose actor owns the producing building are credited.
                    // FilterProduct also returns the target the product counts toward.
                    if (pair.Key.actor == building.buildingOwner && pair.Value.objective.FilterProduct(product, out ObjectiveProductTarget target))
                    {
                        int targetIdx = Array.IndexOf(pair.Value.objective.productTargets, target);
                        // Progress is clamped. With a target of 100 and 95 already counted,
                        // producing 10 stores 100, not 105.
                        pair.Value.generatedProduct[targetIdx] = Mathf.Min(pair.Value.generatedProduct[targetIdx] + amount, target.amount);
                        anyChanges = true;
                    }
                }

                if (anyChanges)
                {
                    // Runs only when some counter moved, and then for all associated events, not
                    // just the credited ones.
                    CheckEvents();
                }
            }
        }

        private void CheckEvents()
        {
            foreach (DynamicWorldEvent dynamicWorldEvent in _associatedEvents)
            {
                // The indexer throws when an associated event has no entry, so
                // InitializeEventState must have run for every event in _associatedEvents.
                GenerationData generationData = _generationData[new DyanmicWorldEventId(dynamicWorldEvent)];
                bool satisfied = true;
                // An event is satisfied when every counter has reached its target amount, and the
                // first counter that falls short breaks out. An objective with no targets counts
                // as satisfied at once.
                for (int targetIdx = 0; targetIdx < generationData.generatedProduct.Length; ++targetIdx)
                {
                    if (generationData.generatedProduct[targetIdx] < generationData.objective.productTargets[targetIdx].amount)
                    {
                        satisfied = false;
                        break;
                    }
                }

                if (satisfied)
                {
                    dynamicWorldEvent.SetCompleted();
                }
            }
        }

        private void BuildingRemoved(Building building)
        {
            // Mirrors BuildingAdded. Buildings without a recipe user were never subscribed, so
            // nothing is removed for them.
            if (building.recipeUser)
            {
                building.recipeUser.onProductProduced -= ProductProduced;
            }
        }

        private void BuildingAdded(Building building)
        {
            if (building.recipeUser)
            {
                building.recipeUser.onProductProduced += ProductProduced;
            }
        }

        public virtual void OnSavegameSerialize()
        {
            // A Dictionary's Keys and Values enumerate in the same order while it is unchanged,
            // which keeps the two lists aligned.
            _serializedIds = _generationData.Keys.ToList();
            _serializedData = _generationData.Values.ToList();
        }

        public virtual void AfterSavegameLoad()
        {
            if (_serializedData != null && _serializedIds != null)
            {
                _generationData.Clear();
                // If the lists differ in length, the extra entries of the longer list are dropped
                // instead of causing an exception.
                var dataCount = Mathf.Min(_serializedIds.Count, _serializedData.Count);
                for (int pairIdx = 0; pairIdx < dataCount; ++pairIdx)
                {
                    _generationData.Add(_serializedIds[pairIdx], _serializedData[pairIdx]);
                }
            }
        }

        /// <summary>
        /// Per-event progress: generatedProduct holds one counter for each entry of
        /// objective.productTargets, in the same order.
        /// </summary>
        [SavegameSpecialSerialized]
        public class GenerationData
        {
            [SavegameSerialized] public int[] generatedProduct;

            [SavegameSerialized(isGameDataEntity = true)] 
            public ProductGenerationDynamicEventObjective objective;
        }
    }
}
