/*
 * Shows budget rows for the active player's buildings, with a drill-down from side-panel category
 * to building type (prefab) to a single building. Awake caches the player's buildings and the
 * asset lists. LoadData groups those buildings into categories, and each category groups them
 * again by prefab. Every selection rebuilds one collection of rows from the in-scope buildings'
 * non-null analyses, then calls UpdateEntries and raises OnModelSelected. Child lists are exposed
 * only while their parent is selected; otherwise a shared empty list is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
	public class BuildingInfoViewModel : BaseBudgetPanelScreen
	{
		public void SelectBuildingCategory(BuildingInfoViewModel.BuildingTypeVMCollection category)
		{
			// Selecting the current category again yields null, which deselects it. The local
			// ChangeSelection returns nothing, so the field is assigned separately.
			category = ((this._selectedCategory != category) ? category : null);
			this.ChangeSelection(this._selectedCategory, category);
			this._selectedCategory = category;
			this._collections.Clear();
			if (this._selectedCategory == null)
			{
				this._selectedType = null;
				this.AddBuildingEntries(this._playerBuildings, this.mainCategoryName);
			}
			else
			{
				// buildingCollections returns real data here only because ChangeSelection has just
				// set the category's selected flag. Every prefab group is flattened back into one
				// building list.
				List<Building> list = (from b in this._selectedCategory.buildingCollections.SelectMany((BuildingInfoViewModel.BuildingVMCollection bc) => bc.data)
				select b.model).ToList<Building>();
				this.AddBuildingEntries(list, this._selectedCategory.name);
			}
			this.UpdateEntries();
			this.OnModelSelected.Invoke(this._collections);
		}

		public void SelectBuildingType(BuildingInfoViewModel.BuildingVMCollection type)
		{
			type = ((this._selectedType != type) ? type : null);
			this.ChangeSelection(this._selectedType, type);
			this._selectedType = type;
			this._collections.Clear();
			if (this._selectedType == null)
			{
				// Deselecting a type returns to the category scope. This reads _selectedCategory,
				// so a category must already be selected.
				List<Building> buildings = (from b in this._selectedCategory.buildingCollections.SelectMany((BuildingInfoViewModel.BuildingVMCollection bc) => bc.data)
				select b.model).ToList<Building>();
				this.AddBuildingEntries(buildings, this._selectedCategory.name);
			}
			else
			{
				List<Building> buildings = (from b in this._selectedType.buildings
				select b.model).ToList<Building>();
				// The type's buildings property is non-empty only because ChangeSelection just
				// selected it, and type.name is the prefab's building name.
				this.AddBuildingEntries(buildings, type.name);
			}
			this.UpdateEntries();
			this.OnModelSelected.Invoke(this._collections);
		}

		public void SelectBuilding(BuildingInfoViewModel.BudgetBuildingVM building)
		{
			// There is no toggle here: passing the same building keeps it selected. Passing null
			// only deselects the old one and leaves the current collection unchanged.
			this.ChangeSelection(this._selectedBuiding, building);
			this._selectedBuiding = building;
			if (this._selectedBuiding != null)
			{
				this._collections.Clear();
				List<Building> buildings = new List<Building>
				{
					this._selectedBuiding.model
				};
				this.AddBuildingEntries(buildings, building.name);
				this.UpdateEntries();
				this.OnModelSelected.Invoke(this._collections);
			}
		}

		private void Awake()
		{
			if (this._playerBuildings == null)
			{
				// Only filled when still null. After that, NeedsReload refreshes the list.
				this._playerBuildings = ManagerBehaviour<BuildingManager>.instance.buildingsList.Where((Building b) => b.GetOwner() == Player.activeActor).ToList<Building>();
			}
			this._sidePanelCategories = GameData.instance.GetAssets<BudgetBuildingCategory>(null);
			this._categories = GameData.instance.GetAssets<BuildingBudgetEntry>(null);
		}

		private void AddBuildingEntries(List<Building> buildings, string categoryName)
		{
			this._collections.Clear();
			// categoryNameFormat is used with string.Format, so {0} receives the name. For
			// example, "{0} buildings" with "Farm" gives "Farm buildings".
			BudgetVMEntryCollection budgetVMEntryCollection = new BudgetVMEntryCollection(new List<BudgetViewModelEntry>(), string.Format(this.categoryNameFormat, categoryName));
			List<BuildingAnalysis> list = buildings.Select((Building b) => b.analysis).ToList<BuildingAnalysis>();
			// Buildings without an analysis are dropped, so no row receives a null analysis.
			list.RemoveAll((BuildingAnalysis a) => a == null);
			foreach (BuildingBudgetEntry buildingBudgetEntry in this._categories)
			{
				// One row per BuildingBudgetEntry asset, each summing its own analysisItems over
				// the same analysis list.
				budgetVMEntryCollection.AddEntry(new BudgetBuildingEntry(buildingBudgetEntry.entryName, buildingBudgetEntry.color, buildingBudgetEntry.icon, list, buildingBudgetEntry.analysisItems, buildingBudgetEntry.entryType));
			}
			this._collections.Add(budgetVMEntryCollection);
		}

		private void ChangeSelection(BaseBudgetPanelScreen.ISelectableEntry oldSelection, BaseBudgetPanelScreen.ISelectableEntry newSelection)
		{
			if (oldSelection != null)
			{
				oldSelection.selected = false;
			}
			if (newSelection != null)
			{
				newSelection.selected = true;
			}
		}

		public override void LoadData()
		{
			// Cleared first so a repeated LoadData does not duplicate side-panel entries.
			this.sidePanelList.Clear();
			foreach (BudgetBuildingCategory cat in this._sidePanelCategories)
			{
				// Buildings with no category are skipped, and membership is decided by
				// IsInCategory against the asset's category.
				List<Building> list = (from b in this._playerBuildings
				where b.category != null && b.category.IsInCategory(cat.category)
				select b).ToList<Building>();
				this.sidePanelList.Add(new BuildingInfoViewModel.BuildingTypeVMCollection(list, cat.icon, cat.category));
			}
			this.AddBuildingEntries(this._playerBuildings, this.mainCategoryName);
		}

		public override bool NeedsReload()
		{
			if (this._collections.Count == 0 || this._playerBuildings == null)
			{
				return true;
			}
			int count = this._playerBuildings.Count;
			// The cached list is replaced even when the count is unchanged, so the next LoadData
			// sees current buildings. A building swapped for another keeps the count equal and
			// returns false.
			this._playerBuildings = ManagerBehaviour<BuildingManager>.instance.buildingsList.Where((Building b) => b.GetOwner() == Player.activeActor).ToList<Building>();
			return count != this._playerBuildings.Count;
		}

		public string categoryNameFormat;

		public string mainCategoryName;

		private BuildingInfoViewModel.BuildingTypeVMCollection _selectedCategory;

		private BuildingInfoViewModel.BuildingVMCollection _selectedType;

		private BuildingInfoViewModel.BudgetBuildingVM _selectedBuiding;

		public List<BuildingInfoViewModel.BuildingTypeVMCollection> sidePanelList = new List<BuildingInfoViewModel.BuildingTypeVMCollection>();

		private List<Building> _playerBuildings;

		private List<BudgetBuildingCategory> _sidePanelCategories = new List<BudgetBuildingCategory>();

		private List<BuildingBudgetEntry> _categories = new List<BuildingBudgetEntry>();

		public class BudgetBuildingVM : BaseBudgetPanelScreen.ISelectableEntry
		{
			public BudgetBuildingVM(Building bldg)
			{
				this.model = bldg;
			}

			public string name
			{
				get
				{
					return this.model.buildingName;
				}
			}

			public Building model { get; }

			public SVGAsset icon
			{
				get
				{
					return (SVGAsset)this.model.svgIcon;
				}
			}

			public bool selected { get; set; }
		}

		public class BuildingTypeVMCollection : BaseBudgetPanelScreen.ISelectableEntry
		{
			public BuildingTypeVMCollection(List<Building> list, SVGAsset svgIcon, DataCategory category)
			{
				this.icon = svgIcon;
				this._category = category;
				// One BuildingVMCollection per distinct prefab. For example, three farms and one
				// mill built from two prefabs give two collections.
				foreach (Building building in list.Select((Building b) => b.prefab).Distinct<Building>())
				{
					this._buildingCollections.Add(new BuildingInfoViewModel.BuildingVMCollection(list, building));
				}
			}

			public string name
			{
				get
				{
					return this._category.categoryName;
				}
			}

			public List<BuildingInfoViewModel.BuildingVMCollection> buildingCollections
			{
				get
				{
					// The same static empty list is shared by every instance, so callers must not
					// add to it.
					if (!this.selected)
					{
						return BuildingInfoViewModel.BuildingTypeVMCollection._emptyList;
					}
					return this._buildingCollections;
				}
			}

			public SVGAsset icon { get; }

			public bool selected { get; set; }

			private readonly DataCategory _category;

			private readonly List<BuildingInfoViewModel.BuildingVMCollection> _buildingCollections = new List<BuildingInfoViewModel.BuildingVMCollection>();

			private static readonly List<BuildingInfoViewModel.BuildingVMCollection> _emptyList = new List<BuildingInfoViewModel.BuildingVMCollection>();
		}

		public class BuildingVMCollection : BaseBudgetPanelScreen.ISelectableEntry
		{
			public BuildingVMCollection(List<Building> buildings, Building prefab)
			{
				this._prefab = prefab;
				foreach (Building building in buildings)
				{
					// Only buildings built from this collection's prefab are wrapped.
					if (building.prefab == this._prefab)
					{
						this.data.Add(new BuildingInfoViewModel.BudgetBuildingVM(building));
					}
				}
			}

			public string name
			{
				get
				{
					Building prefab = this._prefab;
					if (prefab == null)
					{
						return null;
					}
					return prefab.buildingName;
				}
			}

			public SVGAsset icon
			{
				get
				{
					return (SVGAsset)this._prefab.svgIcon;
				}
			}

			public List<BuildingInfoViewModel.BudgetBuildingVM> buildings
			{
				get
				{
					if (!this.selected)
					{
						return BuildingInfoViewModel.BuildingVMCollection._emptyList;
					}
					return this.data;
				}
			}

			public List<BuildingInfoViewModel.BudgetBuildingVM> data { get; } = new List<BuildingInfoViewModel.BudgetBuildingVM>();

			public bool selected { get; set; }

			private readonly Building _prefab;

			private static readonly List<BuildingInfoViewModel.BudgetBuildingVM> _emptyList = new List<BuildingInfoViewModel.BudgetBuildingVM>();
		}

		/// <summary>
		/// Serializable row description: name, icon, colour, entry type and the
		/// AnalysisItemDefinition assets it refers to.
		/// </summary>
		[Serializable]
		public class CategoryInfo
		{
			public string name;

			public SVGAsset icon;

			public Color color;

			public BudgetViewModelEntry.EntryType entryType;

			[GameDataObjectProperty(typeof(AnalysisItemDefinition), null)]
			public List<AnalysisItemDefinition> analysisItems;
		}

		/// <summary>
		/// Serializable pairing of a DataCategory from the "buildingCategories" group with the icon
		/// shown for it.
		/// </summary>
		[Serializable]
		public class SidePanelCategory
		{
			[GameDataObjectProperty(typeof(DataCategory), null, groupName = "buildingCategories")]
			public DataCategory category;

			public SVGAsset icon;
		}
	}
}
