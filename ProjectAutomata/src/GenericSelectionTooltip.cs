/*
 * A pop-up picker that shows tabs, the categories of the selected tab and the objects of the
 * selected category, and reports the chosen object through a callback. Open stores the caller's
 * loader and display delegates. It then calls SelectTab(0), which loads the tab's categories,
 * selects the first one and loads its objects. The public view-model lists are rebuilt on each
 * selection. Update keeps the panel pinned to its anchor and closes it on a right click outside
 * UI, or when the anchor is gone or inactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata;

public class GenericSelectionTooltip : MonoBehaviour
{
	public class TabViewModel
	{
		public int index;

		public DataCategory category;

		public bool isSelected;

		public string tooltip => category.categoryName;

		/// <summary>
		/// Falls back to the top-level category's icon when the category has none; the result is
		/// still null if neither has one.
		/// </summary>
		public SVGAsset icon
		{
			get
			{
				ThemedSVGAsset themedIcon = category.svgIcon;
				if (themedIcon == null)
				{
					themedIcon = category.TopLevelCategory()?.svgIcon;
				}
				return themedIcon;
			}
		}
	}

	public class CategoryViewModel
	{
		public DataCategory category;

		public bool isSelected;
	}

	public class ObjectViewModel
	{
		private Func<object, string> _tooltipGetter;

		/// <summary>
		/// Receives the object's tab as well, so the same object can be enabled on one tab and
		/// disabled on another.
		/// </summary>
		private Func<object, int, bool> _enabledGetter;

		private Func<object, SVGAsset> _iconGetter;

		public object obj { get; set; }

		public int tab { get; set; }

		public SVGAsset svgIcon => _iconGetter(obj);

		public string tooltip => _tooltipGetter(obj);

		/// <summary>
		/// Without an enabled getter every object counts as enabled. The getters run on each read,
		/// so the values follow the current state of obj.
		/// </summary>
		public bool enabled => _enabledGetter?.Invoke(obj, tab) ?? true;

		public ObjectViewModel(object obj, int tab, Func<object, string> tooltipGetter = null, Func<object, int, bool> enabledGetter = null, Func<object, SVGAsset> iconGetter = null)
		{
			this.obj = obj;
			this.tab = tab;
			_tooltipGetter = tooltipGetter;
			_enabledGetter = enabledGetter;
			_iconGetter = iconGetter;
		}
	}

	public List<TabViewModel> tabs;

	public List<CategoryViewModel> currentCategories;

	public CategoryViewModel selectedCategory;

	public List<ObjectViewModel> currentProducts;

	/// <summary>
	/// -1 means no tab; UpdateCurrentCategories then yields an empty list instead of calling the
	/// loader.
	/// </summary>
	public int selectedTab { get; set; } = -1;


	/// <summary>
	/// When false, SelectObject reports the choice but leaves the panel open for further picks.
	/// </summary>
	public bool closeOnSelect = true;

	private Action<object, int> _onSelected;

	private RectTransform _anchor;

	private Func<DataCategory, int, List<object>> loadObjects;

	private Func<int, List<DataCategory>> loadCategories;

	private Func<object, string> _tooltipGetter;

	private Func<object, int, bool> _enabledGetter;

	private Func<object, SVGAsset> _iconGetter;

	/// <summary>
	/// Must run before any Select call, since those read the delegates and tabs stored here. Each
	/// tab view model takes its list position as index, and that int is later passed to the loaders
	/// and to onSelected.
	/// </summary>
	public void Open(Action<object, int> onSelected, RectTransform anchor, List<DataCategory> tabs, Func<DataCategory, int, List<object>> loadObjects, Func<int, List<DataCategory>> loadCategories, Func<object, string> tooltipGetter = null, Func<object, int, bool> enabledGetter = null, Func<object, SVGAsset> iconGetter = null)
	{
		_onSelected = onSelected;
		_tooltipGetter = tooltipGetter;
		_enabledGetter = enabledGetter;
		_iconGetter = iconGetter;
		this.loadCategories = loadCategories;
		this.loadObjects = loadObjects;
		this.tabs = new List<TabViewModel>();
		for (int i = 0; i < tabs.Count; i++)
		{
			this.tabs.Add(new TabViewModel
			{
				index = i,
				category = tabs[i]
			});
		}
		// Selects the first tab before the panel is shown, which loads its categories and objects;
		// this happens even when tabs is empty.
		SelectTab(0);
		base.gameObject.SetActive(value: true);
		Anchor(anchor);
	}

	public void Close()
	{
		CloseInternal();
	}

	public void SelectTab(int index)
	{
		// Only the tab whose position equals index is flagged; an out-of-range index flags none
		// but is still used for loading.
		selectedTab = index;
		for (int i = 0; i < tabs.Count; i++)
		{
			tabs[i].isSelected = index == i;
		}
		// Cleared first so a category from the previous tab is never used to load objects for the
		// new one.
		selectedCategory = null;
		UpdateCurrentCategories();
		// LoadCategories may leave currentCategories null when the loader returns null.
		// That case is treated like an empty list.
		CategoryViewModel categoryViewModel = currentCategories?.FirstOrDefault();
		if (categoryViewModel != null)
		{
			SelectCategory(categoryViewModel);
		}
		else
		{
			UpdateCurrentObjects();
		}
	}

	/// <summary>
	/// Compares by reference, so only a view model from currentCategories is selected; null or any
	/// other instance leaves selectedCategory null and the object list empty.
	/// </summary>
	public void SelectCategory(CategoryViewModel categoryToSelect)
	{
		selectedCategory = null;
		foreach (CategoryViewModel currentCategory in currentCategories)
		{
			bool selected = currentCategory == categoryToSelect;
			currentCategory.isSelected = selected;
			if (selected)
			{
				selectedCategory = currentCategory;
			}
		}
		UpdateCurrentObjects();
	}

	public void SelectObject(object product)
	{
		// The tab is read at selection time, so the callback gets the tab the object was listed
		// under.
		_onSelected(product, selectedTab);
		if (closeOnSelect)
		{
			CloseInternal();
		}
	}

	private void Anchor(RectTransform target)
	{
		_anchor = target;
		base.transform.position = target.position;
	}

	private void CloseInternal()
	{
		base.gameObject.SetActive(value: false);
		selectedCategory = null;
	}

	private void UpdateCurrentCategories()
	{
		if (selectedTab < 0)
		{
			currentCategories = new List<CategoryViewModel>();
		}
		else
		{
			LoadCategories();
		}
	}

	private void UpdateCurrentObjects()
	{
		// With no selected category the loader is not called and an empty list is shown.
		if (selectedCategory == null)
		{
			currentProducts = new List<ObjectViewModel>();
		}
		else
		{
			LoadObjects();
		}
	}

	/// <summary>
	/// Each loaded object is wrapped with the delegates captured in Open and the current tab.
	/// </summary>
	protected virtual void LoadObjects()
	{
		currentProducts = loadObjects(selectedCategory.category, selectedTab).Select(CreateObjectViewModel).ToList();
	}

	protected virtual void LoadCategories()
	{
		// Categories are sorted by ascending uiOrder, so orders 3, 1, 2 display as 1, 2, 3;
		// List.Sort is not stable, so entries with equal orders may appear in any relative order.
		currentCategories = loadCategories(selectedTab)?.Select((DataCategory x) => new CategoryViewModel
		{
			category = x
		}).ToList();
		currentCategories?.Sort((CategoryViewModel x, CategoryViewModel y) => x.category.uiOrder.CompareTo(y.category.uiOrder));
	}

	private ObjectViewModel CreateObjectViewModel(object obj)
	{
		return new ObjectViewModel(obj, selectedTab, _tooltipGetter, _enabledGetter, _iconGetter);
	}

	private void Awake()
	{
		base.gameObject.SetActive(value: false);
	}

	private void Update()
	{
		// The implicit bool check on _anchor also catches a destroyed RectTransform, so the panel
		// closes rather than following a dead anchor.
		if ((Input.GetMouseButtonDown(1) && !Utils.IsPointerOverUI()) || (!_anchor || !_anchor.gameObject.activeInHierarchy))
		{
			Close();
		}
		else
		{
			// Re-applied every frame so the panel follows the anchor when it moves.
			base.transform.position = _anchor.position;
		}
	}
}
