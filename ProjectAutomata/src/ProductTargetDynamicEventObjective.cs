/*
 * Base class for objectives built from product targets, each with an amount, a display name and a
 * product filter. FilterProduct maps a product to the first target whose filter accepts it, and
 * subclasses decide how much is still needed. Description replaces the placeholder with one line
 * per target.
 */
using System;
using System.Text;
using UnityEngine;

namespace ProjectAutomata {
    [LocalizedType]
    [Serializable]
    public class ObjectiveProductTarget {
        public string targetName;
        public int amount;
        public WorldEventProductFilter productFilter;
    }
    
    public abstract class ProductTargetDynamicEventObjective : DynamicEventObjective{
        [TextArea]
        public string descriptionText;

        public ObjectiveProductTarget[] productTargets;

        public abstract int NeededProduct(DynamicWorldEvent dynamicWorldEvent, ProductDefinition definition);

        protected const string PRODUCTS_FORMAT_PARAM = "%p";

        /// <summary>
        /// Cleared and refilled on each GenerateProductList call instead of being allocated anew.
        /// </summary>
        private readonly StringBuilder _builder = new StringBuilder();

        public override string Description(DynamicWorldEvent dynamicEvent) {
            return descriptionText.Replace(PRODUCTS_FORMAT_PARAM, GenerateProductList());
        }

        public bool FilterProduct(ProductDefinition definition, out ObjectiveProductTarget productTarget) {
            // Targets are checked in array order, so a product accepted by several filters is
            // credited to the earliest one.
            foreach (ObjectiveProductTarget target in productTargets) {
                if (target.productFilter.FilterProduct(definition)) {
                    productTarget = target;
                    return true;
                }
            }

            productTarget = null;
            return false;
        }

        protected string GenerateProductList() {
            _builder.Clear();
            foreach (ObjectiveProductTarget productTarget in productTargets) {
                // Example: targets (50, Wood) and (10, Tools) produce "50 Wood\n10 Tools\n", with
                // a trailing newline.
                _builder.AppendFormat("{0} {1}\n",
                    productTarget.amount, productTarget.targetName);
            }

            return _builder.ToString();
        }
    }
}
