using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// Provides easier interface for accessing data about products on given settlement.
    /// </summary>
    public class SettlementProductStatistics : SettlementBehaviour
    {
        /// <summary>
        /// Returns all shops residing in this city.
        /// </summary>
        private List<Shop> shops
        {
            // Sums over the settlement's live shop list, so removed shops no longer count.
            get
            {
                return settlement.buildings.shops;
            }
        }
        
        /// <summary>
        /// Returns number of <paramref name="product"/> that are demanded in all this settlement's shops combined.
        /// </summary>
        /// <param name="product">Product that is being demanded.</param>
        /// <param name="actor">Actor in whose perspective to calculate the demand.</param>
        /// <returns>Total demand based on <paramref name="product"/> in this settlement.</returns>
        public int GetDemand(ProductDefinition product, IActor actor)
        {
            // Demand is judged from the actor's side and summed over all shops, so an empty town
            // gives zero.
            int demand = 0;
            foreach (Shop shop in shops)
            {
                demand += shop.GetDemand(product, actor);
            }
            return demand;
        }

        /// <summary>
        /// Returns total number of <paramref name="product"/> sold this <paramref name="period"/>.
        /// </summary>
        /// <param name="product">Product that is being sold.</param>
        /// <param name="period">Period of purchases to count.</param>
        /// <param name="actor">Actor in whose perspective to calculate the demand.</param>
        /// <returns>Total number of <paramref name="product"/> sold this <paramref name="period"/>.</returns>
        public int GetSoldCount(ProductDefinition product, GamePeriod period, IActor actor)
        {
            // Actor-scoped overload; the next overload counts sales from every actor.
            int soldCount = 0;
            foreach (Shop shop in shops)
            {
                soldCount += shop.GetSoldCount(actor, product, period);
            }
            return soldCount;
        }

        /// <summary>
        /// Returns total number of <paramref name="product"/> sold this <paramref name="period"/> in this settlement.
        /// </summary>
        /// <param name="product">Product that is being sold.</param>
        /// <param name="period">Period of purchases to count.</param>
        /// <returns>Total number of <paramref name="product"/> sold this <paramref name="period"/> in this settlement.</returns>
        public int GetSoldCount(ProductDefinition product, GamePeriod period)
        {
            int soldCount = 0;
            foreach (Shop shop in shops)
            {
                soldCount += shop.GetSoldCount(product, period);
            }
            return soldCount;
        }

        /// <summary>
        /// Returns total number of <paramref name="product"/> sold since <paramref name="from"/> until <paramref name="to"/> in this settlement.
        /// </summary>
        /// <param name="product">Product that is being sold.</param>
        /// <param name="from">Beginning of time slot for purchases.</param>
        /// <param name="to">End of time slot for purchases.</param>
        /// <returns>Total number of <paramref name="product"/> sold since <paramref name="from"/> until <paramref name="to"/> in this settlement.</returns>
        public int GetSoldCount(ProductDefinition product, GameDate from, GameDate to, IActor actor)
        {
            // Adds each shop's count between the two dates for one actor, in the range rules Shop
            // uses.
            int soldCount = 0;
            foreach (Shop shop in shops)
            {
                soldCount += shop.GetSoldCount(actor, product, from, to);
            }
            return soldCount;
        }

        /// <summary>
        /// Returns total number of <paramref name="product"/> sold since <paramref name="from"/> until <paramref name="to"/> in this settlement.
        /// </summary>
        /// <param name="product">Product that is being sold.</param>
        /// <param name="from">Beginning of time slot for purchases.</param>
        /// <param name="to">End of time slot for purchases.</param>
        /// <returns>Total number of <paramref name="product"/> sold since <paramref name="from"/> until <paramref name="to"/> in this settlement.</returns>
        public int GetSoldCount(ProductDefinition product, GameDate from, GameDate to)
        {
            int soldCount = 0;
            foreach (Shop shop in shops)
            {
                soldCount += shop.GetSoldCount(product, from, to);
            }
            return soldCount;
        }

        /// <summary>
        /// Sums per-shop sales figures for the actor between the dates; the units are whatever Shop
        /// reports.
        /// </summary>
        public int GetSalesFigures(ProductDefinition product, GameDate from, GameDate to, IActor actor)
        {
            int figures = 0;
            foreach (Shop shop in shops)
            {
                figures += shop.GetSalesFigures(actor, product, from, to);
            }
            return figures;
        }

        /// <summary>
        /// Returns number of <paramref name="product"/> that are stored in carrier shops.
        /// </summary>
        /// <param name="product">Product that we are checking.</param>
        /// <returns>Total number of <paramref name="product"/> that are stored in carrier shops.</returns>
        public int GetStoredCount(ProductDefinition product)
        {
            int storedCount = 0;
            foreach (Shop shop in shops)
            {
                // Counts product still in the shops' storage, not yet sold.
                storedCount += shop.storage.Count(product);
            }
            return storedCount;
        }
    }
}
