/*
 * Builds the budget entry matching a BudgetEntryType. DEMAND, SUPPLY, STORAGE and SALES give shop
 * entries that take shops then products. PRODUCED and CONSUMED give recipe-user entries whose
 * constructors take products before shops. Products defaults to null. In that case shop entries
 * use each shop's sold list, and recipe-user entries use the distinct products sold by all the
 * shops.
 */
using System;

namespace ProjectAutomata
{
    using System.Collections.Generic;
    using SVGImporter;
    using UnityEngine;

    public static class BudgetEntryFactory
    {
        public static BudgetViewModelEntry CreateBudgetEntry(BudgetEntryType type, string name, Color color, SVGAsset icon, List<Shop> shops,
                                                             List<ProductDefinition> products = null)
        {
            switch (type)
            {
                case BudgetEntryType.DEMAND:
                {
                    return new BudgetDemandEntry(name, color, icon, shops, products);
                }

                case BudgetEntryType.SUPPLY:
                {
                    return new BudgetSupplyEntry(name, color, icon, shops, products);
                }

                case BudgetEntryType.STORAGE:
                {
                    return new BudgetStorageEntry(name, color, icon, shops, products);
                }

                case BudgetEntryType.SALES:
                {
                    return new BudgetSalesEntry(name, color, icon, shops, products);
                }

                case BudgetEntryType.PRODUCED:
                {
                    return new ProducedAmountBudgetViewModelEntry(name, color, icon, products, shops);
                }

                case BudgetEntryType.CONSUMED:
                {
                    return new ConsumedAmountBudgetViewModelEntry(name, color, icon, products, shops);
                }

                default:
                    // Any BudgetEntryType value not listed above throws.
                    throw new NotImplementedException();
            }
        }
    }
}
