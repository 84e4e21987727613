/*
 * A named group of budget entries. The constructor copies the given entries into the collection's
 * own list, so later changes to the caller's list do not affect it.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[Serializable]
	public class BudgetVMEntryCollection
	{
		public List<BudgetViewModelEntry> entries = new List<BudgetViewModelEntry>();

		public string name { get; private set; }

		public BudgetVMEntryCollection(List<BudgetViewModelEntry> entries, string name)
		{
			this.entries.AddRange(entries);
			this.name = name;
		}

		public void AddEntry(BudgetViewModelEntry entry)
		{
			entries.Add(entry);
		}
	}
}
