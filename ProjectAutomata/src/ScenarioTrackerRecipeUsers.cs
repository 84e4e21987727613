/*
 * Tracks the RecipeUser components on buildings so that production of a product can be summed for
 * one owner over a date range. RegisterAllBuildings rebuilds the list from the BuildingManager's
 * buildings, and AddBuilding and RemoveBuilding keep it current as buildings come and go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
    public class ScenarioTrackerRecipeUsers
    {
        private readonly List<RecipeUser> allRecipeUsers = new List<RecipeUser>();

        public void RegisterAllBuildings()
        {
            allRecipeUsers.Clear();
            ManagerBehaviour<BuildingManager>.instance.buildingsList.ForEach(AddBuilding);
        }

        public void AddBuilding(Building building)
        {
            var recipeUser = building.GetComponent<RecipeUser>();
            // Unity's bool test on the component treats a missing component as false, so buildings
            // without a RecipeUser are ignored.
            if (!recipeUser)
                return;

            // A building added twice is stored only once, so its output is never counted twice.
            if (allRecipeUsers.Contains(recipeUser))
                return;

            allRecipeUsers.Add(recipeUser);
        }

        public void RemoveBuilding(Building building)
        {
            var recipeUser = building.GetComponent<RecipeUser>();
            if (!recipeUser)
                return;

            allRecipeUsers.Remove(recipeUser);
        }

        public void Clear() => allRecipeUsers.Clear();

        /// <summary>
        /// Adds up GetProducedInRange over every tracked user whose building belongs to the actor,
        /// and returns 0 when none match.
        /// </summary>
        public int GetProductionInRange(ProductDefinition productDefinition, IActor actor, GameDate from, GameDate to)
        {
            var produced = 0;
            foreach (var recipeUser in allRecipeUsers)
                if (recipeUser.building.GetOwner() == actor)
                    produced += recipeUser.GetProducedInRange(productDefinition, from, to);
            return produced;
        }
    }
}
