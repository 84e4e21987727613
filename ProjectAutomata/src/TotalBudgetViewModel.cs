/*
 * Builds the total budget view from game data. Awake sorts the category assets by orderIndex,
 * regroups every TotalBudgetEntry asset under its parent category, and sorts each category's
 * entries by orderIndex. LoadData then adds one collection per category, with one BudgetCatVMEntry
 * per entry, in that order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ProjectAutomata
{
	public class TotalBudgetViewModel : BaseBudgetPanelScreen
	{
		private void Awake()
		{
			this._budgetCategories = GameData.instance.GetAssets<TotalBudgetCategoryInfo>(null);
			this._budgetCategories.Sort((TotalBudgetCategoryInfo c1, TotalBudgetCategoryInfo c2) => c1.orderIndex.CompareTo(c2.orderIndex));
			List<TotalBudgetEntry> assets = GameData.instance.GetAssets<TotalBudgetEntry>(null);
			foreach (TotalBudgetCategoryInfo totalBudgetCategoryInfo in this._budgetCategories)
			{
				// The category assets' entry lists are cleared before refilling, so running Awake
				// again does not add each entry twice.
				totalBudgetCategoryInfo.budgetEntries.Clear();
			}
			foreach (TotalBudgetEntry totalBudgetEntry in assets)
			{
				// Each entry's parent must be set; a null parent would throw here.
				totalBudgetEntry.parent.budgetEntries.Add(totalBudgetEntry);
			}
			foreach (TotalBudgetCategoryInfo totalBudgetCategoryInfo in this._budgetCategories)
			{
				totalBudgetCategoryInfo.budgetEntries.Sort((TotalBudgetEntry e1, TotalBudgetEntry e2) => e1.orderIndex.CompareTo(e2.orderIndex));
			}
		}

		public override void LoadData()
		{
			foreach (TotalBudgetCategoryInfo totalBudgetCategoryInfo in this._budgetCategories)
			{
				BudgetVMEntryCollection budgetVMEntryCollection = new BudgetVMEntryCollection(new List<BudgetViewModelEntry>(), totalBudgetCategoryInfo.categoryName);
				foreach (TotalBudgetEntry totalBudgetEntry in totalBudgetCategoryInfo.budgetEntries)
				{
					// The entry's category, colour, icon, expense flag and name are passed
					// straight through to the row view model.
					BudgetCatVMEntry entry = new BudgetCatVMEntry(totalBudgetEntry.category, totalBudgetEntry.color, totalBudgetEntry.icon, totalBudgetEntry.isExpense, totalBudgetEntry.entryName);
					budgetVMEntryCollection.AddEntry(entry);
				}
				this._collections.Add(budgetVMEntryCollection);
			}
		}

		private List<TotalBudgetCategoryInfo> _budgetCategories;
	}
}
