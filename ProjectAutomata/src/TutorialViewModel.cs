/*
 * Feeds the tutorial panel: the step text, the objective list and the button states all read from
 * the tutorial manager, and the buttons call back into it. The objective list and description are
 * rebuilt only when the current step changes, reusing view models from a pool filled in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class TutorialViewModel : MonoBehaviour
    {
        private readonly IList<TutorialObjectiveViewModel> _objectives = new List<TutorialObjectiveViewModel>();
        /// <summary>
        /// Holds idle objective view models; Awake fills it with _maxObjectives of them, the most
        /// visible objectives a step can list.
        /// </summary>
        private readonly Queue<TutorialObjectiveViewModel> _pooledObjectives = new Queue<TutorialObjectiveViewModel>();

        [SerializeField]
        private int _maxObjectives = 10;
        private string _stepDescription;
        private TutorialStep _stepLastFrame;

        public TutorialStep step => TutorialManager.instance.step;
        public string stepDescription { get { UpdateModelData(); return _stepDescription; } }
        public bool hasVisibleObjectives { get => step.hasObjectives && Utils.Any(step.objectives, (objective) => objective.visibleInTutorialUI); }
        public bool backButtonVisible { get => TutorialManager.instance.canGoBack && TutorialManager.instance.canObjectiveBeInterrupted; }
        /// <summary>
        /// The back button appears greyed out while going back is possible but the objective can't
        /// be interrupted or an advance is pending.
        /// </summary>
        public bool backButtonVisibleButInactive { get => TutorialManager.instance.canGoBack && (!TutorialManager.instance.canObjectiveBeInterrupted || TutorialManager.instance.waitingToAdvance); }
        /// <summary>
        /// Next shows on revisited steps, and on steps without visible objectives until the
        /// tutorial is completed.
        /// </summary>
        public bool nextButtonVisible { get => TutorialManager.instance.isOldStep || (!hasVisibleObjectives && !tutorialCompleted); }
        /// <summary>
        /// The next-tutorial button shows only on completion, and only when a later tutorial exists
        /// in the main menu list.
        /// </summary>
        public bool nextTutorialButtonVisible { get => tutorialCompleted && TutorialManager.instance.GetTutorialIndex() < MainMenu.instance.tutorials.Count - 1; }
        public int stepNumber { get => TutorialManager.instance.stepNumber; }
        public int stepCount { get => TutorialManager.instance.visibleStepCount; }
        public IList<TutorialObjectiveViewModel> objectives { get { UpdateModelData(); return _objectives; } }

        private void UpdateModelData()
        {
            // Comparing against the step seen last lets repeated property reads reuse the built
            // list.
            if (_stepLastFrame == step)
                return;
            _stepLastFrame = step;
            // Return pooled object to pool
            foreach (var objective in _objectives)
                _pooledObjectives.Enqueue(objective);
            _objectives.Clear();
            // Get pooled objects for current step
            for (int i = 0; i < step.objectives.Length; i++)
            {
                var objective = step.objectives[i];
                if (!objective.visibleInTutorialUI)
                    continue;
                // Dequeue throws on an empty pool, so a step must not have more visible objectives
                // than _maxObjectives.
                var viewModel = _pooledObjectives.Dequeue();
                // Order is the index in the step's full objective array, so hidden objectives
                // leave gaps: visible objectives at 0 and 2 get orders 0 and 2.
                viewModel.Order = i;
                viewModel.objective = objective;
                viewModel.objectiveDescription = InputManager.instance.Format(objective.description);
                _objectives.Add(viewModel);
            }
            _stepDescription = InputManager.instance.Format(step.description);
        }

        public bool tutorialCompleted => TutorialManager.instance.tutorialCompleted;
        public bool canAdvance => TutorialManager.instance.CanAdvanceTutorial();

        public void Back()
        {
            TutorialManager.instance.GoBack();
        }

        public void Next()
        {
            TutorialManager.instance.AdvanceTutorial();
        }

        public void EndTutorial()
        {
            MainMenu.instance.ReturnToMainMenuImmediately(null);
        }

        public void NextTutorial()
        {
            TutorialManager.instance.NextTutorial();
        }

        #region Unity Interface Implementation

        private void Awake()
        {
            for (int i = 0; i < _maxObjectives; i++)
                _pooledObjectives.Enqueue(new TutorialObjectiveViewModel());
        }

        #endregion Unity Interface Implementation
    }
}
