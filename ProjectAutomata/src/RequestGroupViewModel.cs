/*
 * Shows one product's logistic requests as a list of rows and animates the swap of two rows when
 * one is moved up or down. Every frame, Update re-reads the active player's requests for the
 * product and drops destroyed ones. When expanded, it then syncs one view model per request in
 * ascending priority order; when collapsed, it only stores their count. A move handler finds the
 * neighbouring request through the logistic network, looks up its row via _modelToViewModel and
 * starts a single swap animation, with layout and list binding switched off while it runs. When
 * the animation ends, the priority change is applied, the two view models are swapped in requests
 * and sibling order is repaired before layout is switched back on.
 */
using System;
using System.Collections.Generic;
using SVGImporter;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public class RequestGroupViewModel : MonoBehaviour
    {
        /// <summary>
        /// Disabled for the length of a swap animation so it does not reposition the rows being
        /// moved by hand; FinishAnimation re-enables it.
        /// </summary>
        public LayoutGroup layout;
        public DataBindingListLeaf listLeaf;
        public float animationDuration = 0.5f;
        /// <summary>
        /// Peak horizontal pivot offset given to the moving row during a swap; see UpdateAnimation
        /// for how it varies over time.
        /// </summary>
        public float animationHorizontalPivot = -0.05f;
        public AnimationCurve animationCurve = AnimationCurve.EaseInOut(0, 0f, 1f, 1f);

        /// <summary>
        /// Maps each listed request to the row currently showing it, so a neighbour returned by the
        /// network can be turned into its view model.
        /// </summary>
        private Dictionary<LogisticRequest, LogisticRequestViewModel> _modelToViewModel =
            new Dictionary<LogisticRequest, LogisticRequestViewModel>();

        /// <summary>
        /// Null while idle; otherwise holds the one running swap, and move requests are ignored
        /// while it is set.
        /// </summary>
        private AnimationData? _animation;

        public List<LogisticRequestViewModel> requests { get; } = new List<LogisticRequestViewModel>();

        public ProductDefinition product { get; set; }

        public string productName => product?.productName;

        public SVGAsset svgIcon => product?.svgIcon;

        /// <summary>
        /// Only refreshed while collapsed; while expanded it keeps its last collapsed value, and
        /// the row count is requests.Count.
        /// </summary>
        public int requestCount { get; set; }

        public bool expanded { get; set; }

        /// <summary>
        /// Takes effect on the next Update, which picks the expanded or collapsed path.
        /// </summary>
        public void ToggleExpanded()
        {
            expanded = !expanded;
        }

        private void Update()
        {
            // Runs before the animation step, so rows are re-synced with the network every frame,
            // also during a swap.
            UpdateRequestViewModels();

            if (_animation.HasValue)
            {
                if (!UpdateAnimation())
                {
                    FinishAnimation();
                }
            }
        }

        private void UpdateRequestViewModels()
        {
            // The returned list comes from ListPool and is given back at the end of this method,
            // so it must not be kept.
            var models = Player.activeActor.logisticNetwork.GetRequests(product);

            // NOTE: the logistic requests could have been deleted already, but the network may be not notified about it.
            for (var i = models.Count - 1; i >= 0; i--)
            {
                // Unity's bool conversion is false for destroyed objects; walking backwards keeps
                // RemoveAt from skipping the element that shifts into index i.
                if (!models[i])
                {
                    models.RemoveAt(i);
                }
            }

            if (expanded)
            {
                // Ascending priority: a request with priority 1 lands above one with priority 3.
                models.Sort((x, y) => x.priority.CompareTo(y.priority));
                UpdateRequestViewModels(models);
            }
            else
            {
                requestCount = models.Count;
            }
            ListPool<LogisticRequest>.Return(models);
        }

        /// <summary>
        /// Rows are reused by position. Extra view models past models.Count are dropped from the
        /// end with their handlers detached, existing ones are re-pointed at the request at the
        /// same index, and missing ones are created and subscribed. Example: 4 view models and 2
        /// requests keep indices 0 and 1, re-pointed at the two sorted requests.
        /// </summary>
        private void UpdateRequestViewModels(List<LogisticRequest> models)
        {
            for (var i = requests.Count - 1; i >= models.Count; i--)
            {
                var viewModel = requests[i];
                viewModel.moveDownRequested -= OnMoveRequestDown;
                viewModel.moveUpRequested -= OnMoveRequestUp;
                // Removal from the dictionary is only attempted while the request still evaluates
                // as alive.
                if (viewModel.request)
                {
                    _modelToViewModel.Remove(viewModel.request);
                }
                requests.RemoveAt(i);
            }

            for (var i = 0; i < models.Count; i++)
            {
                var model = models[i];
                LogisticRequestViewModel viewModel;
                if (i < requests.Count)
                {
                    viewModel = requests[i];
                }
                else
                {
                    viewModel = new LogisticRequestViewModel();
                    viewModel.moveUpRequested += OnMoveRequestUp;
                    viewModel.moveDownRequested += OnMoveRequestDown;
                    requests.Add(viewModel);
                }
                viewModel.endpoint = model.endpoint;
                viewModel.request = model;
                viewModel.context = LogisticRequestViewModelContext.LOGISTIC_ROUTES_PANEL;
                // Indexer assignment, so a request already mapped simply points to its new row.
                _modelToViewModel[model] = viewModel;
            }
        }

        private void OnMoveRequestUp(LogisticRequestViewModel viewModel)
        {
            // Only one swap runs at a time; presses during an animation are dropped, not queued.
            if (_animation != null)
            {
                return;
            }

            // Without a predecessor there is no neighbour row to swap with, so nothing happens.
            if (!Player.activeActor.logisticNetwork.TryGetRequestPredecessor(viewModel.request, out var order))
            {
                return;
            }
            // The neighbour must have a row in _modelToViewModel, or the indexer throws
            // KeyNotFoundException.
            var other = _modelToViewModel[order];
            // The network priority is only changed when the animation finishes, through this
            // callback, which FinishAnimation calls with the moved view model.
            AnimateViewModel(viewModel, other, x =>
            {
                var network = Player.activeActor.logisticNetwork;
                network.DecreaseRequestPriority(x.request);
            });
        }

        private void OnMoveRequestDown(LogisticRequestViewModel viewModel)
        {
            if (_animation != null)
            {
                return;
            }

            // Mirror of moving up: the successor is the swap partner, and the completion callback
            // calls IncreaseRequestPriority.
            if (!Player.activeActor.logisticNetwork.TryGetRequestSuccessor(viewModel.request, out var order))
            {
                return;
            }
            var other = _modelToViewModel[order];
            AnimateViewModel(viewModel, other, x =>
            {
                var network = Player.activeActor.logisticNetwork;
                network.IncreaseRequestPriority(x.request);
            });
        }

        private void AnimateViewModel(
            LogisticRequestViewModel viewModel,
            LogisticRequestViewModel target,
            Action<LogisticRequestViewModel> onAnimationCompleted)
        {
            _animation = PrepareAnimation(viewModel, target, onAnimationCompleted);
        }

        private AnimationData PrepareAnimation(
            LogisticRequestViewModel vmFrom,
            LogisticRequestViewModel vmTo,
            Action<LogisticRequestViewModel> onAnimationCompleted)
        {
            // Turns off layouting of all request groups in the parent panel as well as this
            // group's own layout and list binding, so positions set by the animation hold until
            // FinishAnimation turns them back on.
            var viewModelGroup = GetComponentInParent<LogisticRoutesPanelViewModel>();
            viewModelGroup.SetRequestGroupsLayoutingEnabled(false);
            layout.enabled = false;
            listLeaf.enabled = false;

            // Both view models must already have list elements in listLeaf; the direct casts throw
            // if a representation is not a DataBindingListElement.
            var elementFrom = (DataBindingListElement)listLeaf.representations[vmFrom];
            var elementTo = (DataBindingListElement)listLeaf.representations[vmTo];
            var rFrom = (RectTransform)elementFrom.transform;
            var rTo = (RectTransform)elementTo.transform;

            // The original index is saved so ForceUiUpdateAfterAnimation can restore it; moving
            // the row last makes it draw above the other rows while it slides.
            var siblingIndex = rFrom.GetSiblingIndex();
            rFrom.SetAsLastSibling();

            return new AnimationData
            {
                vmFrom = vmFrom,
                vmTo = vmTo,
                rectFrom = rFrom,
                rectTo = rTo,
                rectFromSiblingIndexBeforeAnimation = siblingIndex,
                positionFrom = rFrom.position,
                positionTo = rTo.position,
                onAnimationCompleted = onAnimationCompleted
            };
        }

        /// <summary>
        /// Advances progress by unscaled time, so the swap runs even when game time is paused or
        /// scaled, and returns false once progress reaches 1. With a 0.5 s duration at 60 fps, each
        /// frame adds about 0.033, so a swap takes about 30 frames.
        /// </summary>
        private bool UpdateAnimation()
        {
            var data = _animation.Value;
            data.t += Time.unscaledDeltaTime / animationDuration;
            data.t = Mathf.Min(data.t, 1);
            var t = animationCurve.Evaluate(data.t);
            data.rectFrom.position = Vector3.Lerp(data.positionFrom, data.positionTo, t);
            data.rectTo.position = Vector3.Lerp(data.positionTo, data.positionFrom, t);
            // NOTE: pivot bending
            var pivot = data.rectFrom.pivot;
            // Uses raw progress, not the curve. With the default 0.5 s duration this is sin(t·π),
            // so pivot.x is 0 at the start, -0.05 at t = 0.5 and 0 again at t = 1.
            pivot.x = animationHorizontalPivot * Mathf.Sin(data.t * 0.5f * Mathf.PI / animationDuration);
            data.rectFrom.pivot = pivot;
            // AnimationData is a struct, so the modified copy must be written back or the progress
            // is lost.
            _animation = data;
            return data.t < 1;
        }

        private void FinishAnimation()
        {
            // ForceUiUpdateAfterAnimation reads _animation, so it is cleared only at the end; the
            // callback receives the moved view model.
            _animation.Value.onAnimationCompleted?.Invoke(_animation.Value.vmFrom);
            ForceUiUpdateAfterAnimation();

            var viewModelGroup = GetComponentInParent<LogisticRoutesPanelViewModel>();
            viewModelGroup.SetRequestGroupsLayoutingEnabled(true);
            layout.enabled = true;
            listLeaf.enabled = true;
            _animation = null;
        }

        /// <summary>
        /// Swaps the two view models in requests to match the new order, then puts the moved row
        /// back at its saved sibling index and exchanges it with the partner's index.
        /// </summary>
        private void ForceUiUpdateAfterAnimation()
        {
            var data = _animation.Value;
            var indexOf = requests.IndexOf(data.vmFrom);
            var indexOfTo = requests.IndexOf(data.vmTo);
            requests[indexOf] = data.vmTo;
            requests[indexOfTo] = data.vmFrom;

            // NOTE: sibling order will be out of sync after the list layout animation. We need to re-fix it manually.
            var rF = data.rectFrom;
            var rT = data.rectTo;
            rF.SetSiblingIndex(data.rectFromSiblingIndexBeforeAnimation);

            var siblingIndex = rT.GetSiblingIndex();
            // Example moving up: from is at 3 and to is at 2; after from is restored to 3, 3 > 2
            // moves from to 2 and pushes to to 3. Moving down: after the restore, from is at 2 and
            // to is at 3; 2 < 3 moves to to 2, leaving from at 3.
            if (data.rectFromSiblingIndexBeforeAnimation > siblingIndex)
            {
                rF.SetSiblingIndex(siblingIndex);
            }
            else
            {
                rT.SetSiblingIndex(data.rectFromSiblingIndexBeforeAnimation);
            }
        }

        /// <summary>
        /// Snapshot of one swap: both view models and their rects, their start positions, the moved
        /// row's original sibling index, the completion callback and progress t from 0 to 1.
        /// </summary>
        private struct AnimationData
        {
            public LogisticRequestViewModel vmFrom;
            public LogisticRequestViewModel vmTo;
            public RectTransform rectFrom;
            public RectTransform rectTo;
            public int rectFromSiblingIndexBeforeAnimation;
            public Vector3 positionFrom;
            public Vector3 positionTo;
            public Action<LogisticRequestViewModel> onAnimationCompleted;
            public float t;
        }
    }
}
