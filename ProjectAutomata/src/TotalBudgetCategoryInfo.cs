/*
 * Editor-created asset for a named, ordered group of total budget entries; the entry list is not
 * serialized, so each load starts it empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Budget Panel Data/TotalBudgetCategoryInfo")]
	public class TotalBudgetCategoryInfo : ScriptableObject
	{
		public int orderIndex;
		public string categoryName;
		[System.NonSerialized] public List<TotalBudgetEntry> budgetEntries = new List<TotalBudgetEntry>();
	}
}
