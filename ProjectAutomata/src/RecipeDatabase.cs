/*
 * Once game data has loaded, builds lookup tables that link products, recipes and the buildings
 * able to run them, and answers queries against these tables. Initialize first maps each recipe to
 * the building assets whose RecipeUser lists it. Then it gives each product a node with the
 * recipes that make it, the recipes that use it and the buildings that can make it. Recipes
 * flagged excludeInRecipeGraph stay out of the nodes but remain in the recipe-to-building map.
 * Unknown keys return a default ReadOnlyList.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Rise of Industry/Recipe Database")]
	[GameDataLoadedListener(int.MinValue)]
	public class RecipeDatabase : ScriptableObject, IGameDataLoadedListener
	{
		private class GraphNode
		{
			public List<Recipe> originatingFrom;

			public List<Recipe> usedIn;

			public List<Building> originBuildings;

			public GraphNode()
			{
				originatingFrom = new List<Recipe>();
				usedIn = new List<Recipe>();
				originBuildings = new List<Building>();
			}
		}

		private static RecipeDatabase _singletonInstance;

		/// <summary>
		/// Holds every node; lookups go through _nodeMappings.
		/// </summary>
		private LinkedList<GraphNode> _graph;

		private Dictionary<ProductDefinition, GraphNode> _nodeMappings;

		private Dictionary<Recipe, List<Building>> _recipeBuildingMappings;

		public static RecipeDatabase instance
		{
			get
			{
				if (!_singletonInstance)
				{
					// Lazily takes the first RecipeDatabase asset in game data and caches it.
					_singletonInstance = (RecipeDatabase)GameData.instance.GetAssetsRO(typeof(RecipeDatabase))[0];
				}
				return _singletonInstance;
			}
		}

		public ReadOnlyList<Recipe> GetRecipes(ProductDefinition product)
		{
			GraphNode value;
			// The dictionaries are created in Initialize, so queries need OnGameDataLoaded to have
			// run first.
			if (!_nodeMappings.TryGetValue(product, out value))
			{
				return default(ReadOnlyList<Recipe>);
			}
			return new ReadOnlyList<Recipe>(value.originatingFrom);
		}

		public ReadOnlyList<Recipe> GetRecipesWhereProductIsUsed(ProductDefinition product)
		{
			GraphNode value;
			if (!_nodeMappings.TryGetValue(product, out value))
			{
				return default(ReadOnlyList<Recipe>);
			}
			return new ReadOnlyList<Recipe>(value.usedIn);
		}

		public ReadOnlyList<Building> GetOriginsOfRecipe(Recipe recipe)
		{
			List<Building> value;
			if (!_recipeBuildingMappings.TryGetValue(recipe, out value))
			{
				return default(ReadOnlyList<Building>);
			}
			return new ReadOnlyList<Building>(value);
		}

		public ReadOnlyList<Building> GetOriginsOfProduct(ProductDefinition product)
		{
			GraphNode value;
			if (!_nodeMappings.TryGetValue(product, out value))
			{
				return default(ReadOnlyList<Building>);
			}
			return new ReadOnlyList<Building>(value.originBuildings);
		}

		public void OnGameDataLoaded()
		{
			Initialize();
		}

		private void Initialize()
		{
			_graph = new LinkedList<GraphNode>();
			_nodeMappings = new Dictionary<ProductDefinition, GraphNode>();
			_recipeBuildingMappings = new Dictionary<Recipe, List<Building>>();
			Stopwatch stopwatch = Stopwatch.StartNew();
			List<Recipe> list;
			foreach (Building asset in GameData.instance.GetAssetsRO(typeof(Building)))
			{
				RecipeUser component = asset.GetComponent<RecipeUser>();
				if (component == null)
				{
					continue;
				}
				foreach (Recipe availableRecipe in component.availableRecipes)
				{
					if (!availableRecipe)
					{
						Debug.LogError($"Null recipe on {component}");
						continue;
					}
					// A building that lists the same recipe twice is added to that recipe's list
					// twice.
					if (!_recipeBuildingMappings.TryGetValue(availableRecipe, out var value))
					{
						value = new List<Building>();
						_recipeBuildingMappings.Add(availableRecipe, value);
					}
					value.Add(asset);
				}
			}
			// The list is borrowed from a pool and returned once all products are processed.
			list = ListPool<Recipe>.Get();
			foreach (Recipe recipe in GameData.instance.GetAssetsRO(typeof(Recipe)))
			{
				if (!recipe.excludeInRecipeGraph)
				{
					list.Add(recipe);
				}
			}
			foreach (ProductDefinition product in GameData.instance.GetAssetsRO(typeof(ProductDefinition)))
			{
				GraphNode graphNode = CreateGraphNode(product);
				foreach (Recipe item in list)
				{
					// A recipe that both consumes and produces a product appears in both of its
					// lists.
					if (item.ingredients.Count(product) > 0)
					{
						graphNode.usedIn.Add(item);
					}
					if (item.result.Count(product) > 0)
					{
						graphNode.originatingFrom.Add(item);
					}
				}
				// Buildings are not deduplicated, so a building that runs two recipes making this
				// product is listed twice.
				foreach (Recipe originRecipe in graphNode.originatingFrom)
				{
					ReadOnlyList<Building> originsOfRecipe = GetOriginsOfRecipe(originRecipe);
					if (!originsOfRecipe.notNull)
					{
						continue;
					}
					foreach (Building origin in originsOfRecipe)
					{
						graphNode.originBuildings.Add(origin);
					}
				}
			}
			ListPool<Recipe>.Return(list);
			stopwatch.Stop();
			Debug.Log($"Recipe database initialized in {stopwatch.Elapsed.TotalSeconds:0.000} seconds.");
		}

		private GraphNode CreateGraphNode(ProductDefinition product)
		{
			GraphNode graphNode = new GraphNode();
			_graph.AddFirst(graphNode);
			// Add throws if the same product asset is seen twice.
			_nodeMappings.Add(product, graphNode);
			return graphNode;
		}
	}
}
