/*
 * Checks TechTreeManager's lookups from a building or a recipe to the unlocks that gate it. The
 * assets are built in code and loaded into GameData through TestGameData. Named creates a named
 * ScriptableObject and NewBuilding creates a Building in a category. The test wires unlocks to one
 * building, to a whole category and to recipes, creates the manager only after the data is loaded,
 * then queries it.
 */
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>The TechTreeManager's answers about which unlock a building or recipe needs, read from GameData.</summary>
  public class TechTreeManagerTests
  {
    static T Named<T>(string name) where T : ScriptableObject
    {
      var asset = ScriptableObject.CreateInstance<T>();
      asset.name = name;
      return asset;
    }

    static Building NewBuilding(string name, BuildingCategory category)
    {
      var building = new GameObject(name).AddComponent<Building>();
      building.category = category;
      return building;
    }

    [Fact]
    public void AnswersWhichUnlockABuildingAndARecipeNeed()
    {
      Engine.Reset();
      var factories = Named<BuildingCategory>("Factories");
      var farms = Named<BuildingCategory>("Farms");
      Building mill = NewBuilding("Mill", factories);
      Building bakery = NewBuilding("Bakery", factories);
      Building barn = NewBuilding("Barn", farms);
      var millUnlock = Named<TechTreeBuildingUnlock>("Mill unlock");
      millUnlock.building = mill;
      var factoryUnlock = Named<TechTreeBuildingUnlock>("Factory unlock");
      // factoryUnlock covers the whole Factories category and is loaded ahead of millUnlock, so
      // the mill assertion shows the building-specific unlock wins regardless of load order.
      factoryUnlock.category = factories;
      Recipe bread = Named<Recipe>("Bread");
      Recipe beer = Named<Recipe>("Beer");
      var breadUnlock = Named<TechTreeRecipeUnlock>("Bread unlock");
      breadUnlock.recipes = new[] { bread };
      var bakingUnlock = Named<TechTreeRecipeUnlock>("Baking unlock");
      // Two unlocks both list bread, so the recipe lookup returns both, in load order. Beer is
      // listed by none.
      bakingUnlock.recipes = new[] { bread };
      TestGameData.Load(factories, farms, mill, bakery, barn, factoryUnlock, millUnlock, bread, beer, breadUnlock, bakingUnlock);
      // Created after TestGameData.Load, so its answers come from the loaded data.
      var manager = new GameObject("TechTreeManager").AddComponent<TechTreeManager>();

      // An unlock naming the building wins over one that unlocks its whole category.
      Assert.Same(millUnlock, manager.GetUnlockForBuilding(mill));
      Assert.Same(factoryUnlock, manager.GetUnlockForBuilding(bakery));
      // No unlock names barn or its Farms category, so the answer is null.
      Assert.Null(manager.GetUnlockForBuilding(barn));

      ReadOnlyList<TechTreeRecipeUnlock> unlocks = manager.GetUnlocksForRecipe(bread);
      Assert.Equal(new[] { breadUnlock, bakingUnlock }, unlocks);
      Assert.Equal(0, manager.GetUnlocksForRecipe(beer).count);
      // Destroyed at the end, so the manager does not outlive the test.
      Object.DestroyImmediate(manager.gameObject);
    }
  }
}
