/*
 * Header view for one key-binding category. Sorting compares the categories' uiOrder in ascending
 * order.
 */
using System;
using TMPro;
using UnityEngine;

namespace ProjectAutomata {
	public class KeyBindingCategoryView : MonoBehaviour, IComparable<KeyBindingCategoryView> {
		public TMP_Text name;
		[NonSerialized]
		public ButtonCategory category;
		public int CompareTo(KeyBindingCategoryView other) {
			return category.uiOrder.CompareTo(other.category.uiOrder);
		}
	}
}
