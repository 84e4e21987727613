/*
 * Keeps one indicator for each registered tutorial target that the tutorial currently lets the
 * player interact with. Every frame it counts down a delay and shows the indicators only once the
 * delay reaches zero. At most once per interval it destroys indicators whose target is gone or no
 * longer allowed, and spawns indicators for newly allowed targets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class TargetIndicatorManager : MonoBehaviour
    {
        [SerializeField]
        private TargetIndicator _indicatorPrefab;

        [SerializeField]
        private float _updatedInterval = 0.05f;

        private readonly ICollection<TutorialObjectiveTarget> _targets = new List<TutorialObjectiveTarget>();
        private readonly IDictionary<TutorialObjectiveTarget, TargetIndicator> _indicatorsByTarget = new Dictionary<TutorialObjectiveTarget, TargetIndicator>();
        private readonly List<TutorialObjectiveTarget> _temp = new List<TutorialObjectiveTarget>();

        private double _nextUpdateTime;

        /// <summary>
        /// Seconds left before the indicators show; counted down in unscaled time and never below
        /// zero.
        /// </summary>
        public float delay { get; set; }

        public void RegisterTarget(TutorialObjectiveTarget target)
        {
            _targets.Add(target);
        }

        public void UnregisterTarget(TutorialObjectiveTarget target)
        {
            _targets.Remove(target);
        }

        private void UpdateIndicators()
        {
            float time = Time.unscaledTime;
            if (time < _nextUpdateTime)
                return;
            _nextUpdateTime = time + _updatedInterval;

            // The keys are copied into _temp first because removing from the dictionary while
            // enumerating it would throw.
            _temp.AddRange(_indicatorsByTarget.Keys);
            foreach(var target in _temp)
            {
                if (!target || !TutorialManager.instance.CanInteractWith(target.gameObject))
                {
                    Destroy(_indicatorsByTarget[target].gameObject);
                    _indicatorsByTarget.Remove(target);
                }
            }
            _temp.Clear();

            foreach (var target in _targets)
            {
                if (!_indicatorsByTarget.ContainsKey(target) && TutorialManager.instance.CanInteractWith(target.gameObject))
                {
                    var indicator = Instantiate(_indicatorPrefab);
                    indicator.target = target;
                    indicator.transform.SetParent(transform, false);
                    // A new indicator's visible flag stays false until the next frame's Update,
                    // because Update sets the flags before this method runs.
                    indicator.gameObject.SetActive(true);
                    _indicatorsByTarget[target] = indicator;
                }
            }
        }

        #region Unity Interface Implementation

        private void Update()
        {
            delay = Mathf.Max(delay - Time.unscaledDeltaTime, 0f);
            bool visible = Mathf.Approximately(delay, 0f);
            foreach (var kvp in _indicatorsByTarget)
                kvp.Value.visible = visible;
            UpdateIndicators();
        }

        #endregion Unity Interface Implementation
    }
}
