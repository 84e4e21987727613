/*
 * Holds the budget entry collections it is handed; SetBudgetEntries stores the caller's list
 * reference rather than a copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class BudgetEntriesViewModel : MonoBehaviour {
		public List<BudgetVMEntryCollection> entries = new List<BudgetVMEntryCollection>();

		public void SetBudgetEntries(List<BudgetVMEntryCollection> budgetVMEntryCollections) {
			entries = budgetVMEntryCollections;
		}
	}
}
