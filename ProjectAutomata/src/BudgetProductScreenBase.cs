/*
 * Builds the sales budget view for product screens as one entry collection. Awake loads the
 * total-sales category assets. AddProductEntries turns each of them into one row, using the shops
 * and products passed in. ChangeSelection moves the selected flag from one entry to another.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class BudgetProductScreenBase : BaseBudgetPanelScreen
	{
		protected List<TotalSalesEntryInfo> _totalSalesCategories = new List<TotalSalesEntryInfo>();

		public string mainCollectionName;

		protected virtual void Awake()
		{
			this._totalSalesCategories = GameData.instance.GetAssets<TotalSalesEntryInfo>(null);
		}

		protected void AddProductEntries(List<Shop> shops, string collectionName, List<ProductDefinition> products = null)
		{
			// Clearing first means that after this call _collections holds exactly one collection,
			// whatever it held before.
			this._collections.Clear();
			BudgetVMEntryCollection budgetVMEntryCollection = new BudgetVMEntryCollection(new List<BudgetViewModelEntry>(), collectionName);
			foreach (TotalSalesEntryInfo totalSalesEntryInfo in this._totalSalesCategories)
			{
				budgetVMEntryCollection.AddEntry(BudgetEntryFactory.CreateBudgetEntry(totalSalesEntryInfo.entryType, totalSalesEntryInfo.entryName, totalSalesEntryInfo.color, totalSalesEntryInfo.icon, shops, products));
			}
			this._collections.Add(budgetVMEntryCollection);
		}

		/// <summary>
		/// Either argument may be null. The old entry is deselected before the new one is selected,
		/// and the new one is returned so callers can store it in one expression.
		/// </summary>
		protected BaseBudgetPanelScreen.ISelectableEntry ChangeSelection(BaseBudgetPanelScreen.ISelectableEntry oldSelection, BaseBudgetPanelScreen.ISelectableEntry newSelection)
		{
			if (oldSelection != null)
			{
				oldSelection.selected = false;
			}
			if (newSelection != null)
			{
				newSelection.selected = true;
			}
			return newSelection;
		}
	}
}
