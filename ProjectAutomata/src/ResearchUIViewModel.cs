/*
 * Binds the active player's research state to the research panel: unlock points, efficiency,
 * remaining time and cost, progress and the active unlock. It also keeps a list of queued unlocks
 * for drag-and-drop reordering. Awake builds that list once and subscribes OnQueueChange to the
 * state's queue-change event, so later queue edits rebuild it. StartDrag stores the dragged
 * unlock, Drop hands it to MoveInFrontOf, and EndDrag and OnDisable clear it.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata {
    ///<summary> ViewModel for various <see cref="TechTreeAgentResearchState" /> components. </summary>
    public class ResearchUIViewModel : MonoBehaviour {
        /// <summary>
        /// Shared fallback returned when the active actor has no tech tree or research state, so
        /// bindings read default values.
        /// </summary>
        private static readonly TechTreeAgentResearchState EMPTY = new TechTreeAgentResearchState();

        public class TechTreeUnlockViewModel {
            public ResearchUIViewModel researchUiViewModel;

            public TechTreeUnlock unlock { get; set; }

            public SVGAsset icon => unlock.icon;
            /// <summary>
            /// Compares against the parent's dragged unlock so each queued item can show itself as
            /// the one being dragged.
            /// </summary>
            public bool isDragged => researchUiViewModel.dragged == unlock;
        }

        public TechTreeAgentResearchState TechTreeAgentResearchState {
            get {
                var techTree = Player.activeActor.techTree;
                return techTree?.research ?? EMPTY;
            }
        }

        public int unlockPoints => TechTreeAgentResearchState.unlockPoints;
        public bool hasUnlockPoints => unlockPoints > 0;
        public bool hasMoreThanOneUnlockPoint => unlockPoints > 1;
        public int efficiency => TechTreeAgentResearchState.efficiencyIndex;
        /// <summary>
        /// This is true only when the efficiency index is 0; the int is widened to float for the
        /// comparison.
        /// </summary>
        public bool isResearchStopped => Mathf.Approximately(efficiency, 0);
        /// <summary>
        /// Rounds the remaining days up; for example, 1.2 days becomes 2, so needsMoreThanOneDay is
        /// false only at one day or less.
        /// </summary>
        public int remainingTime => Mathf.CeilToInt(TechTreeAgentResearchState.remainingTime);
        public bool needsMoreThanOneDay => remainingTime > 1;
        public string remainingCost => Currency.ToString(TechTreeAgentResearchState.remainingCost);
        public float researchProgress => TechTreeAgentResearchState.smoothResearchProgress;
        public TechTreeUnlock activeUnlock => TechTreeAgentResearchState.activeUnlock;

        public TechTreeUnlock dragged { get; set; }
        public bool isDragging => dragged;

        public bool isResearchingAnything => activeUnlock;

        public List<TechTreeUnlockViewModel> unlockQueue => _queuedUnlocks;

        private readonly List<TechTreeUnlockViewModel> _queuedUnlocks = new List<TechTreeUnlockViewModel>();

        private void Awake() {
            OnQueueChange();
            TechTreeAgentResearchState.onQueueChangeEvent += OnQueueChange;
        }

        private void OnDisable() {
            dragged = null;
        }

        private void OnQueueChange() {
            _queuedUnlocks.Clear();
            // The first queue entry is skipped, so the list holds only the entries after it; a
            // queue of zero or one entries gives an empty list.
            if (TechTreeAgentResearchState.queue.Count > 1) {
                for (var index = 1; index < TechTreeAgentResearchState.queue.Count; index++) {
                    var unlock = TechTreeAgentResearchState.queue[index];
                    _queuedUnlocks.Add(new TechTreeUnlockViewModel {
                        unlock = unlock,
                        researchUiViewModel = this
                    });
                }
            }
        }

        public void SetEfficiency(int efficiency) {
            TechTreeAgentResearchState.SetEfficiency(efficiency);
        }

        public void CancelResearch(TechTreeUnlock unlock) {
            TechTreeAgentResearchState.CancelResearch(unlock);
        }

        public void StartDrag(TechTreeUnlock unlock) {
            dragged = unlock;
        }

        public void EndDrag(TechTreeUnlock unlock) {
            dragged = null;
        }

        public void Drop(TechTreeUnlock unlock) {
            // MoveInFrontOf returns without change if either unlock is null, or if the move would
            // place the dragged unlock ahead of one it requires or behind one that requires it.
            TechTreeAgentResearchState.MoveInFrontOf(dragged, unlock);
        }
    }
}
