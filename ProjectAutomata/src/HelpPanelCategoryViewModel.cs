/*
 * Wraps one help category for the UI: builds an entry view model per entry in uiOrder order, all
 * starting disabled, and reports the category as enabled when any entry is. Selecting an entry
 * replaces the owning HelpPanelViewModel's shared selectedEntries list with that entry, and
 * deselecting the category deselects all its entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata {
	public class HelpPanelCategoryViewModel {
		public HelpPanelCategory category { get; }
		public string title => category?.name;
		public List<HelpPanelEntryViewModel> entriesViewModels { get; private set; }

		private HelpPanelViewModel _helpPanel;

		/// <summary>
		/// Returns the same list instance on every read, refilled each time, so a reference kept by
		/// a caller changes on the next read.
		/// </summary>
		public List<HelpPanelEntryViewModel> enabledEntriesViewModels {
			get {
				_enabledEntriesViewModels.Clear();
				foreach (var t in entriesViewModels) {
					if (t.isEnabled) {
						_enabledEntriesViewModels.Add(t);
					}
				}

				return _enabledEntriesViewModels;
			}
		}
		
		private List<HelpPanelEntryViewModel> _enabledEntriesViewModels = new List<HelpPanelEntryViewModel>();
		public HelpPanelCategoryViewModel helpPanelCategoryViewModel => this;

		public HelpPanelCategoryViewModel(HelpPanelCategory category, HelpPanelViewModel helpPanel) {
			_helpPanel = helpPanel;
			this.category = category;
			
			var entries = category.entries;
			// Sorts the asset's own list in place, so the category asset's entry order changes
			// too; orders 3, 1, 2 become 1, 2, 3.
			entries.Sort((x, y) => x.uiOrder - y.uiOrder);
			entriesViewModels = entries.Select(x => new HelpPanelEntryViewModel(x, helpPanel)).ToList();
			foreach (var entryViewModel in entriesViewModels) {
				// Entries start hidden until HelpPanelViewModel enables all of them or a given
				// set.
				entryViewModel.isEnabled = false;
			}
		}

		/// <summary>
		/// A category is shown only while at least one of its entries is enabled.
		/// </summary>
		public bool isEnabled {
			get {
				if (entriesViewModels == null) {
					return false;
				}
				foreach (var t in entriesViewModels) {
					if (t.isEnabled) {
						return true;
					}
				}
				return false;
			}
		}

		private bool _isSelected;
		public bool isSelected {
			get { return _isSelected; }
			set {
				if (value != _isSelected) {
					_isSelected = value;
					// Only deselection cascades to the entries; selecting the category leaves
					// entry selection to SelectEntry.
					if (!value) {
						if (entriesViewModels != null) {
							foreach (var entryViewModel in entriesViewModels) {
								entryViewModel.isSelected = false;
							}
						}
					}
				}
			}
		}
		

		/// <summary>
		/// Enabling the entry first keeps a selected entry visible. If the entry is not in this
		/// category, every entry here ends deselected and selectedEntries stays empty.
		/// </summary>
		public void SelectEntry(HelpPanelEntryViewModel entryToSelect) {
			entryToSelect.isEnabled = true;
			_helpPanel.selectedEntries.Clear();
			foreach (var entryViewModel in entriesViewModels) {
				entryViewModel.isSelected = entryViewModel == entryToSelect;
				if (entryViewModel.isSelected) {
					_helpPanel.selectedEntries.Add(entryViewModel);
				}
			}
		}
		
		private void SelectEntry(HelpPanelEntry entry) {
			foreach (var entryViewModel in entriesViewModels) {
				if (entryViewModel.entry == entry) {
					SelectEntry(entryViewModel);
					return;
				}
			}
		}
	}
}
