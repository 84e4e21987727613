/*
 * Maps product categories to price, growth and demand-cap modifiers configured as an asset. Each
 * getter resolves a category through GetEntry and falls back to the matching default field when no
 * entry exists. The ProductDefinition overloads cast the product's category to ProductCategory and
 * forward to the category versions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Product/Modifier Info")]
    public class ProductCategoryModifierInfo : ScriptableObject
    {
        public List<Entry> modifiers;
        public float defaultPriceModifier = 1;
        public float defaultGrowthModifier = 1;
        public RangedInt defaultDemandCap = new RangedInt(100, 1000);

        /// <summary>
        /// The explicit cast throws InvalidCastException if the product's category is not a
        /// ProductCategory; the same holds for every ProductDefinition overload here.
        /// </summary>
        public RangedInt GetDemandCap(ProductDefinition product)
        {
            return GetDemandCap((ProductCategory)product.category);
        }

        public RangedInt GetDemandCap(ProductCategory category)
        {
            // Entry is a class, so ?. yields null when no entry matches and ?? substitutes the
            // default. An unlisted category therefore gets the cap built from 100 and 1000.
            return GetEntry(category)?.demandCap ?? defaultDemandCap;
        }

        public float GetPriceModifier(ProductCategory category)
        {
            return GetEntry(category)?.priceModifier ?? defaultPriceModifier;
        }

        public float GetPriceModifier(ProductDefinition product)
        {
            return GetPriceModifier((ProductCategory)product.category);
        }

        public float GetGrowthModifier(ProductCategory category)
        {
            return GetEntry(category)?.growthModifier ?? defaultGrowthModifier;
        }

        public float GetGrowthModifier(ProductDefinition product)
        {
            return GetGrowthModifier((ProductCategory)product.category);
        }

        public bool HasCategory(ProductCategory category)
        {
            return GetEntry(category) != null;
        }

        public bool HasProduct(ProductDefinition product)
        {
            return HasCategory((ProductCategory)product.category);
        }

        /// <summary>
        /// A linear scan that returns the first entry whose category matches. With duplicate
        /// entries for one category, only the earliest counts.
        /// </summary>
        private Entry GetEntry(ProductCategory category)
        {
            foreach(Entry entry in modifiers)
            {
                if (entry.category == category)
                    return entry;
            }
            return null;
        }

        [Serializable]
        public class Entry
        {
            [GameDataObjectProperty(null)]
            public ProductCategory category;
            public float priceModifier;
            public float growthModifier;
            public RangedInt demandCap;
        }
    }
}
