/*
 * At the end of each day, adds up how much of one product each recipe user tracked for it produced
 * on that day, and writes the total to a stat.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class ProductionAchievementTracker : MonoBehaviour, IWorldReadyListener {
        private List<RecipeUser> _recipeUsers = new List<RecipeUser>();
        public ProductDefinition product;
        public Stat stat;

        public void OnWorldBecameReady(bool isLoadedFromSavegame) {
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }

        private void OnDayEnd(GameDate date) {
            // The list is reused from day to day, so it is cleared before being refilled.
            _recipeUsers.Clear();
            ManagerBehaviour<ProductionStatsTracker>.instance.GetRecipeUsersForProduct(product, _recipeUsers);
            int prodCount = 0;
            foreach (RecipeUser recipeUser in _recipeUsers) {
                prodCount += recipeUser.GetProducedInRange(product, date, date);
            }

            stat.SetValue(prodCount, true);
        }
    }
}
