/*
 * Presents an UnlockableModifier as a list of elements, one per modifier value, for UI binding.
 * Changing the modifier, the label provider or the tooltip provider rebuilds the list, including
 * position flags, labels and tooltips. Every frame, Update refreshes each element's unlocked and
 * selected flags from the modifier. SetIndex passes a choice through to the modifier.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class UnlockableModifierViewModel : MonoBehaviour
    {
        public UnlockableModifier modifier
        {
            get => _modifier;
            set
            {
                // Assigning the same reference again does not rebuild, so existing elements keep
                // their labels.
                if (_modifier != value)
                {
                    _modifier = value;
                    ResetElements();
                }
            }
        }

        public IUnlockableModifierValueLabelProvider labelProvider
        {
            get => _labelProvider;
            set
            {
                if (_labelProvider != value)
                {
                    _labelProvider = value;
                    ResetElements();
                }
            }
        }

        public IUnlockableModifierValueTooltipProvider tooltipProvider
        {
            get => _tooltipProvider;
            set
            {
                if (_tooltipProvider != value)
                {
                    _tooltipProvider = value;
                    ResetElements();
                }
            }
        }

        /// <summary>
        /// The same list instance is cleared and refilled, so bindings may hold on to it.
        /// </summary>
        public List<UnlockableModifierViewModelElement> elements { get; } = new List<UnlockableModifierViewModelElement>();
        
        private UnlockableModifier _modifier;
        private IUnlockableModifierValueLabelProvider _labelProvider;
        private IUnlockableModifierValueTooltipProvider _tooltipProvider;

        public void SetIndex(int index)
        {
            // Ignored when no modifier is set.
            modifier?.SetIndex(index);
        }

        private void ResetElements()
        {
            elements.Clear();
            // With no modifier, or a destroyed one, the list stays empty.
            if (!modifier)
                return;

            var values = modifier.modifierValues;
            for (var i = 0; i < values.Count; i++)
            {
                // For three values, element 0 is first, 2 is last and 1 is middle. A single value
                // is both first and last, so it is not middle. A null provider leaves the label or
                // tooltip null.
                elements.Add(new UnlockableModifierViewModelElement
                {
                    index = i,
                    isFirstElement = i == 0,
                    isLastElement = i == values.Count - 1,
                    label = labelProvider?.GetLabel(i),
                    tooltip = tooltipProvider?.GetTooltip(i),
                });
            }
        }

        private void UpdateElements()
        {
            // Does nothing when no modifier was set, because the element list is then empty.
            for (int i = 0; i < elements.Count; i++)
            {
                var element = elements[i];
                element.unlocked = modifier.IsUnlocked(i);
                // At most one element is selected: the one whose index equals modifierValueIndex.
                element.selected = modifier.modifierValueIndex == i;
            }
        }

        private void Update()
        {
            UpdateElements();
        }

        public class UnlockableModifierViewModelElement
        {
            public int index { get; set; }
            public bool isFirstElement { get; set; }
            public bool isLastElement { get; set; }
            public bool isMiddleElement => !isFirstElement && !isLastElement;

            public string label { get; set; }
            public bool unlocked { get; set; }
            public bool selected { get; set; }
            public string tooltip { get; set; }
        }
    }
}
