/*
 * Opens a product selection tooltip from this slot. On a pick, it stores the product in
 * justSelectedDefinition before firing invokeOnSelect, so bound handlers can read it. Tooltip
 * text, enabled state and shown amount come from an IProductSelectionSlotCustomBehaviour found on
 * this object or a parent in Awake, if there is one.
 */
using UI.DataBindings;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class ProductSelectionSlot : MonoBehaviour
	{
		[Header("Generic leaf set")]
		public ProductDefinition setDefinition;

		[Header("Selection event and parameter")]
		public ProductDefinition justSelectedDefinition;

		public DataBindingInvoker invokeOnSelect;

		[Header("Tooltip")]
		public bool isAdvanced;

		public RectTransform anchor;

		public bool dontOpenIfOnlyOneSelectionAvailable = true;

		public int useAdvancedThreshold = 9;

		[Header("Simplified tooltip")]
		public List<ProductDefinition> simpleSelections;

		private IProductSelectionSlotCustomBehaviour _customBehaviour;

		public void StartSelection()
		{
			System.Func<ProductDefinition, string> customTooltipMethod = null;
			System.Func<ProductDefinition, bool> customEnabledMethod = null;
			System.Func<ProductDefinition, int> customAmountToShow = null;
			if (_customBehaviour != null)
			{
				customTooltipMethod = _customBehaviour.GetTooltip;
				customEnabledMethod = _customBehaviour.IsEnabled;
				customAmountToShow = _customBehaviour.GetStoredAmount;
			}
			// The advanced tooltip opens when it is forced or when the simple list is longer than
			// the threshold: with a threshold of 9, ten entries switch to advanced. With one entry
			// and dontOpenIfOnlyOneSelectionAvailable set, nothing opens.
			if (isAdvanced || (simpleSelections != null && simpleSelections.Count > useAdvancedThreshold))
			{
				ProductSelectionTooltip.OpenAdvanced(OnProductSelected, anchor, customTooltipMethod, customEnabledMethod, customAmountToShow);
			}
			else if (simpleSelections != null && (!dontOpenIfOnlyOneSelectionAvailable || simpleSelections.Count > 1))
			{
				ProductSelectionTooltip.OpenSimple(simpleSelections.ToArray(), OnProductSelected, anchor, customTooltipMethod, customEnabledMethod, customAmountToShow);
			}
		}

		private void OnProductSelected(ProductDefinition product)
		{
			justSelectedDefinition = product;
			invokeOnSelect.Invoke();
		}

		private void Awake()
		{
			_customBehaviour = GetComponentInParent<IProductSelectionSlotCustomBehaviour>();
		}
	}
}
