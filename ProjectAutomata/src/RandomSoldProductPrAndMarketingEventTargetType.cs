/*
 * Picks a product sold in shops as an event target, from this settlement's shops or from every
 * settlement's shops. It can be limited to products with a recipe unlocked by the active player or
 * any AI player. The choice is saved by asset name through serializedData, so a later resolution
 * returns the same product rather than picking again.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/PR && Marketing/Targets/Random Sold Product")]
    public class RandomSoldProductPrAndMarketingEventTargetType : PrAndMarketingEventTargetType
    {
        public bool onlySettlementShops = true;
        public bool onlyResearchedProducts = true;

        public override object GetTargetObject(SettlementBase settlement, int seed, ref string serializedData)
        {
            ProductDefinition product = null;
            if (!string.IsNullOrEmpty(serializedData))
                product = GameData.instance.GetAsset<ProductDefinition>(serializedData);

            // A null lookup result falls back to choosing from the seed.
            if (product == null)
                product = ChooseTargetProduct(settlement, seed);

            serializedData = product.name;
            return product;
        }

        private ProductDefinition ChooseTargetProduct(SettlementBase settlement, int seed)
        {
            var products = ListPool<ProductDefinition>.Get();

            var soldInShops = onlySettlementShops
                ? settlement.buildings.shops
                : SettlementManager.instance.settlements.SelectMany(s => s.buildings.shops);
            foreach (var shop in soldInShops)
            {
                foreach (var product in shop.sold)
                {
                    if (onlyResearchedProducts && !IsProductResearched(product))
                        continue;

                    products.Add(product);
                }
            }

            // A product sold by several shops appears once per shop, which makes it more likely to
            // be picked. The seed is non-negative, so, for example, seed 17 with 5 entries picks
            // index 2.
            var result = products[seed % products.Count];
            ListPool<ProductDefinition>.Return(products);
            return result;
        }

        /// <summary>
        /// A product counts as researched if any recipe for it is unlocked in the active player's
        /// tech tree or in any AI player's tech tree.
        /// </summary>
        private bool IsProductResearched(ProductDefinition product)
        {
            if (IsProductResearched(product, Player.activeActor.techTree))
                return true;

            foreach (var player in AiPlayerManager.instance.aiPlayers)
                if (IsProductResearched(product, player.techTree))
                    return true;

            return false;
        }

        private bool IsProductResearched(ProductDefinition product, ITechTreeAgent techTree)
        {
            foreach (var recipe in RecipeDatabase.instance.GetRecipes(product))
                if (techTree.IsRecipeUnlocked(recipe))
                    return true;
            return false;
        }

        public override string GetTargetObjectName(object targetObject) => ((ProductDefinition) targetObject).productName;
    }
}
