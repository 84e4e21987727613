/*
 * Builds the help panel's state from every help category in the game database, sorted by uiOrder,
 * and keeps two lists: all category view models and the visible ones with at least one enabled
 * entry. Initialize runs once, from Awake or from the first public call that needs it, so the
 * panel can be driven before Awake. Enabling entries, opening an entry or selecting a category
 * each rebuild the visible list, and selecting a category marks it alone as selected and selects
 * its first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace ProjectAutomata {
	public class HelpPanelViewModel : MonoBehaviour {
		public TMP_FontAsset linksFont;

		public List<HelpPanelCategoryViewModel> categoriesViewModels { get; private set; }
		public List<HelpPanelEntryViewModel> selectedEntries { get; private set; }

		private List<HelpPanelCategory> _categories;
		private List<HelpPanelCategoryViewModel> _allCategoriesViewModels;
		private bool _initialized;

		private void Awake() {
			Initialize();
		}

		private void Initialize() {
			// The flag is set before any work, so a second call returns at once even if the first
			// stopped early.
			if (_initialized) return;
			_initialized = true;
			
			categoriesViewModels = new List<HelpPanelCategoryViewModel>();
			selectedEntries = new List<HelpPanelEntryViewModel>();
			
			_categories = new List<HelpPanelCategory>();
			GameData.instance.GetAssets(_categories);
			if (_categories.Count == 0) {
				Debug.LogError($"No help panel categories in GDB!");
				return;
			}
			
			_categories.Sort((x, y) => x.uiOrder - y.uiOrder);

			_allCategoriesViewModels = _categories
				.Select(x => new HelpPanelCategoryViewModel(x, this))
				.ToList();

			// In a campaign all entries stay disabled, so the visible list is empty and no
			// category is selected below until entries are enabled.
			if (!ManagerBehaviour<GameParametersManager>.instance.world.campaignEnabled) {
				// Outside a campaign every entry is available.
				EnableAllEntries();
			}
			
			// This list is filled only by UpdateCategoriesList, which in this method runs only
			// through EnableAllEntries.
			if (categoriesViewModels.Count > 0) {
				SelectCategory(categoriesViewModels[0]);
			}
		}
		
		public void EnableAllEntries() {
			foreach (var category in _allCategoriesViewModels) {
				foreach (var entry in category.entriesViewModels) {
					entry.isEnabled = true;
				}
			}
			UpdateCategoriesList();
		}

		public void SetEnabledEntries(List<HelpPanelEntry> entries) {
			Initialize();
			foreach (var category in _allCategoriesViewModels) {
				foreach (var entry in category.entriesViewModels) {
					// Entries not in the list are disabled, so this replaces the enabled set
					// rather than adding to it.
					entry.isEnabled = entries.Contains(entry.entry);
				}
			}
			UpdateCategoriesList();
		}
		
		public void OpenEntry(HelpPanelEntry entry) {
			Initialize();
			// Every category is searched, so an entry inside a fully disabled category is found
			// and enabled, which makes its category visible.
			foreach (var category in _allCategoriesViewModels) {
				foreach (var entryViewModel in category.entriesViewModels) {
					if (entryViewModel.entry == entry) {
						entryViewModel.isEnabled = true;
						SelectCategory(category);
						category.SelectEntry(entryViewModel);
						return;
					}
				}
			}
		}
		
		public void SelectCategory(HelpPanelCategoryViewModel category) {
			// Refreshing first lets a category that just gained an enabled entry be selected.
			UpdateCategoriesList();
			
			// Hidden categories are ignored, leaving the current selection as it was.
			if (!categoriesViewModels.Contains(category)) {
				return;
			}

			foreach (var categoryViewModel in categoriesViewModels) {
				categoryViewModel.isSelected = categoryViewModel == category;
			}
			
			if (category.entriesViewModels.Count > 0) {
				// This also enables the first entry, since SelectEntry enables what it selects; in
				// OpenEntry the requested entry then replaces this selection.
				category.SelectEntry(category.entriesViewModels[0]);
			}

		}
		
		private void UpdateCategoriesList() {
			// Visible categories keep the uiOrder sort of _allCategoriesViewModels.
			categoriesViewModels.Clear();
			foreach (var category in _allCategoriesViewModels) {
				if (category.isEnabled) {
					categoriesViewModels.Add(category);
				}
			}
		}
	}
}
