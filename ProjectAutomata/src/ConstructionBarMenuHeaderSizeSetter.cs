/*
 * Each late frame, stretches a group header horizontally to cover its group's share of the menu's
 * columns. It sums the column counts of all visible groups and finds where the assigned group
 * starts and ends in that sum. It sets the RectTransform anchors to those fractions and touches
 * the transform only when the numbers change.
 */
using UI.DataBindings;
using UnityEngine;

namespace ProjectAutomata
{
    public class ConstructionBarMenuHeaderSizeSetter : MonoBehaviour
    {
        public ConstructionBarViewModel constructionBar;
        public ConstructionBarMenuEntryGroupViewModel group { get; set; }

        private ConstructionBarMenuViewModel menu => constructionBar.menu;
        private int _minIndex;
        private int _maxIndex;
        private int _count;

        private void OnEnable()
        {
            // The -1 values force the first LateUpdate after enabling to apply the anchors.
            _minIndex = -1;
            _maxIndex = -1;
            _count = -1;
        }

        private void LateUpdate()
        {
            if (group == null)
                return;

            int index = 0, minIndex = 0, maxIndex = 0;
            foreach (ConstructionBarMenuEntryGroupViewModel viewModel in menu.groups)
            {
                if (viewModel.Equals(group))
                    index = minIndex;

                // Here minIndex serves as the running column total; after the loop it holds the
                // total for all groups.
                minIndex += Mathf.Min(viewModel.entries.Count, viewModel.layoutMaxColumnCount);

                if (viewModel.Equals(group))
                    maxIndex = minIndex;
            }

            if (_minIndex == index && _maxIndex == maxIndex && _count == minIndex) return;

            _minIndex = index;
            _maxIndex = maxIndex;
            _count = minIndex;
            var rt = (RectTransform)transform;
            // Example: groups of 3, 2 and 1 columns with this header on the second give anchors
            // from 3/6 to 5/6.
            rt.anchorMin = new Vector2((float)index / minIndex, 0);
            rt.anchorMax = new Vector2((float)maxIndex / minIndex, 1);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            rt.pivot = new Vector2(0, 0.5f);
        }
    }
}
