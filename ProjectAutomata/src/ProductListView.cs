/*
 * Tracks product categories and the products of the selected category for a list view. Awake
 * builds one unselected Category per "productCategories" asset and selects the first one.
 * SelectCategory clears every flag, marks the given category and reloads currentProducts from its
 * assets.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata;

public class ProductListView : MonoBehaviour
{
	[Serializable]
	public class Category
	{
		public DataCategory dataCategory;

		public bool isSelected;
	}

	[Header("UI Bindings")]
	public Category[] categories;

	public ProductDefinition[] currentProducts;

	public void Awake()
	{
		categories = GameData.instance.GetAssets<DataCategory>("productCategories").Select((DataCategory c) => new Category
		{
			dataCategory = c,
			isSelected = false
		}).ToArray();
		// Indexing element 0 requires at least one category asset.
		SelectCategory(categories[0]);
	}

	public void SelectCategory(Category cat)
	{
		foreach (Category category in categories)
		{
			category.isSelected = false;
		}
		cat.isSelected = true;
		currentProducts = (from p in GameData.instance.GetAssets<ProductDefinition>(cat.dataCategory)
			select p).ToArray();
	}
}
