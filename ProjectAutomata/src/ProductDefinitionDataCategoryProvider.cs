/*
 * Overrides a product's category by the tier of its first recipe. Tier 2, for example, maps to
 * tierToCategory[2].
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Product Definition Data Category Override")]
	public class ProductDefinitionDataCategoryProvider : ScriptableObject, IDataCategoryProvider<ProductDefinition>
	{
		[GameDataObjectProperty(typeof(DataCategory), "productCategories")]
		public List<DataCategory> tierToCategory;
		
		public DataCategory GetOverrideCategory(ProductDefinition obj)
		{
			var recipes = RecipeDatabase.instance.GetRecipes(obj);
			// A product with no recipe, or with a tier past the end of the list, keeps its own
			// category.
			if (recipes.count == 0)
				return obj.category;

			Recipe recipe = recipes[0];
			if (recipe.tier >= tierToCategory.Count)
				return obj.category;

			return tierToCategory[recipe.tier];
		}
	}
}
