/*
 * Base for AI placement searches. Subclasses implement FindPlacement and Dispose and pass
 * candidates to TryEnqueueResult, which validates, evaluates, finds paths for and scores each one.
 * Candidates scoring at least evaluationThreshold are queued at once. Lower ones wait in a side
 * list until FlushLowScoreResults either queues them best first or, if the search is no longer
 * SEARCHING, disposes them. Callers poll HasResult and TryGetResult. Initialize must run first,
 * because it creates the validator and evaluator copies used throughout.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public abstract class PlacementFinder : ScriptableObject, IPlacementFinder {
        /// <summary>
        /// Guards _state. The result queue is locked on itself, and the low-score flush takes both
        /// locks.
        /// </summary>
        private readonly object _stateLock = new object();
        
        public PlacementValidator validator;
        public PlacementEvaluator evaluator;
        [Range(0, 1)]
        public float evaluationThreshold = .9f;

        private Queue<Placement> _results = new Queue<Placement>();
        private List<Placement> _lowScoreResults = new List<Placement>();
        private PlacementValidator _validatorInstance;
        private PlacementEvaluator _evaluatorInstance;

        public IActor actor { get; private set; }
        
        private PlacementFinderState _state;
        
        /// <summary>
        /// Instantiate gives each finder its own validator and evaluator copies, including the
        /// validator's connection buffer. The validator copy also gets the shared pathfinder here.
        /// </summary>
        public void Initialize(IActor actor, IAiSharedPathfinder sharedPathfinder) {
            this.actor = actor;
            _validatorInstance = Instantiate(validator);
            _validatorInstance.Initialize(sharedPathfinder);
            _evaluatorInstance = Instantiate(evaluator);
        }

        public abstract void FindPlacement(Building prefab, PlacementContext context, SettlementTier tier, List<IPlacementFinderDecorator> decorators = null);

        public abstract void Dispose(Placement placement);

        public bool TryGetResult(Building prefab, PlacementContext context, SettlementTier tier, out Placement placement) {
            placement = null;
            // The head of the queue is validated again before it is handed out.
            lock (_results) {
                if (_results.Count == 0)
                    return false;

                placement = _results.Dequeue();
                
                // Verification is required in case the AI was loaded through a savegame, as the building layers haven't
                // been filled yet at this point in time, and we don't know how they will look after the building layers
                // are retrieved at the end of the deserialization process. The state of the game may have changed when
                // compared to the state when the AI planned that placement.
                if (!ValidatePlacement(placement, prefab, context, tier)) {
                    // Only the rejected placement is dropped. The rest stay queued, so a later
                    // call can try the next one.
                    placement.Dispose();
                    return false;
                }
                
                // Once one result is taken, every other queued candidate is disposed and the
                // search is told to stop.
                foreach (Placement otherPlacement in _results)
                    otherPlacement.Dispose();

                _results.Clear();
                Stop();
            }

            return true;
        }

        /// <summary>
        /// The cheap checks run before the path search, and each evaluation step can discard the
        /// candidate. Returns true even when the candidate is parked in the low-score list rather
        /// than queued.
        /// </summary>
        protected bool TryEnqueueResult(Placement placement, Building prefab, PlacementContext context,
            SettlementTier tier, List<int> affectedTiles) {

            if (!ValidatePlacement(placement, prefab, context, tier, affectedTiles))
                return false;
            
            _evaluatorInstance.EvaluatePlacement(placement, actor, prefab, context, affectedTiles, out PlacementEvaluation placementEvaluation);
            if (placementEvaluation.discard)
                return false;

            // Paths found here are stored on placement.paths and are scored by the next step.
            if (!FindPathsForPlacement(placement, prefab, context, affectedTiles))
                return false;
            
            _evaluatorInstance.EvaluatePaths(placement, actor, prefab, context, affectedTiles, out PlacementEvaluation pathsEvaluation);
            if (pathsEvaluation.discard)
                return false;
            
            _evaluatorInstance.CombineEvaluations(prefab, placementEvaluation, pathsEvaluation, out PlacementEvaluation combinedEvaluation);
            placement.score = combinedEvaluation.score;

            // Example: with threshold 0.9, a score of 0.75 is held back and a score of 0.95 is
            // queued immediately.
            if (placement.score < evaluationThreshold) {
                _lowScoreResults.Add(placement);
            } else EnqueueResult(placement);

            return true;
        }

        protected void FlushLowScoreResults() {
            // Takes _results before _stateLock. EnqueueResult re-enters both locks on the same
            // thread, which C# lock permits.
            lock (_results) lock (_stateLock) {
                int startingNewResultsCount = _lowScoreResults.Count;

                if (_state == PlacementFinderState.SEARCHING) {
                    // Orders by highest score first and breaks ties by lower index. Example: (0.8,
                    // index 5), (0.6, index 1), (0.8, index 2) become index 2, index 5, index 1.
                    _lowScoreResults.Sort((x, y) => {
                        int resultScoreComparison = y.score.CompareTo(x.score);
                        return resultScoreComparison == 0 ? x.index.CompareTo(y.index) : resultScoreComparison;
                    });
                    
                    for (int i = 0; i < startingNewResultsCount; i++) {
                        Placement placement = _lowScoreResults[i];
                        EnqueueResult(placement);
                    }
                } else {
                    // A search that is stopping or finished discards its held-back candidates
                    // through the subclass's Dispose.
                    for (int i = 0; i < startingNewResultsCount; i++) {
                        Placement placement = _lowScoreResults[i];
                        Dispose(placement);
                    }
                }

                _lowScoreResults.Clear();
            }
        }

        /// <summary>
        /// When no tile list is given, one is taken from the pool, filled from the prefab topology,
        /// and returned after validation.
        /// </summary>
        protected bool ValidatePlacement(Placement placement, Building prefab, PlacementContext context, SettlementTier tier,
            List<int> affectedTiles = null) {

            bool usePooledTiles = affectedTiles == null;
            if (usePooledTiles) affectedTiles = GetAffectedTilesPooled(placement, prefab);

            BuildingValidationResponse response =
                _validatorInstance.ValidatePlacement(placement, prefab, context, affectedTiles, tier);
            
            if (usePooledTiles) ListPool<int>.Return(affectedTiles);

            // Only CANNOT_PLACE counts as failure; any other response passes.
            return response != BuildingValidationResponse.CANNOT_PLACE;
        }

        protected bool FindPathsForPlacement(Placement placement, Building prefab, PlacementContext context,
            List<int> affectedTiles) {
            
            return _validatorInstance.FindPathsForPlacement(placement, prefab, context, affectedTiles);
        }

        private void EnqueueResult(Placement placement) {
            lock (_results) {
                // Placements that arrive after the search has left SEARCHING are disposed instead
                // of queued.
                if (state != PlacementFinderState.SEARCHING) {
                    Dispose(placement);
                    return;
                }
                
                _results.Enqueue(placement);
            }
        }

        private List<int> GetAffectedTilesPooled(Placement placement, Building prefab) {
            List<int> tiles = ListPool<int>.Get();
            prefab.topology.GetAffectedTiles(placement.tile, placement.rotation, tiles);
            return tiles;
        }

        public PlacementFinderState state {
            get {
                lock (_stateLock) return _state;
            }
            protected set {
                lock (_stateLock) _state = value;
            }
        }
        
        /// <summary>
        /// Only moves SEARCHING to STOPPING; any other state is left unchanged.
        /// </summary>
        public void Stop() {
            lock (_stateLock) {
                if (_state == PlacementFinderState.SEARCHING)
                    _state = PlacementFinderState.STOPPING;
            }
        }
        
        public bool HasResult() {
            lock (_results) {
                return _results.Count > 0;
            }
        }
    }
}
