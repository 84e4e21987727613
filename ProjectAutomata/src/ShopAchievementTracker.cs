/*
 * At the end of each month, reports how many products of the selected categories the active player
 * sold at this shop over the past month, with one stat per category.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class ShopAchievementTracker : MonoBehaviour {
        [Serializable]
        public class CategoryStats {
            [GameDataObjectProperty(typeof(DataCategory), "productCategories")]
            public DataCategory productCat;

            public Stat stat;
        }

        public CategoryStats[] categoryStats;

        private Shop _shop;
        private Dictionary<DataCategory, Stat> _stats = new Dictionary<DataCategory, Stat>();
        private readonly GamePeriod _month = new GamePeriod(0, 1, 0);

        private void Start() {
            _shop = GetComponent<Shop>();
            foreach (CategoryStats categoryStat in categoryStats) {
                // Dictionary.Add throws if two entries use the same category.
                _stats.Add(categoryStat.productCat, categoryStat.stat);
            }

            // Subscribed here and removed in OnDestroy when the TimeManager still exists.
            ManagerBehaviour<TimeManager>.instance.onMonthEnd += OnMonthEnd;
        }

        private void OnDestroy() {
            if (ManagerBehaviour<TimeManager>.instance != null) {
                ManagerBehaviour<TimeManager>.instance.onMonthEnd -= OnMonthEnd;
            }
        }

        private void OnMonthEnd(GameDate gd) {
            foreach (ProductDefinition soldProduct in _shop.sold) {
                //Figure out if we track this product category
                if (_stats.ContainsKey(soldProduct.category)) {
                    // Products in untracked categories are skipped. Several sold products of one
                    // category each call SetValue on that category's stat in turn.
                    _stats[soldProduct.category].SetValue(
                        _shop.GetSoldCount(Player.activeActor, soldProduct, _month), true);
                }
            }
        }
    }
}
