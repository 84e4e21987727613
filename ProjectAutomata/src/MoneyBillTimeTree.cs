/*
 * Time tree of bills whose aggregator adds the new entry's amount into the first bill and returns
 * that same object.
 */
using Newtonsoft.Json;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class MoneyBillTimeTree : TimeTree<MoneyBill>
    {
        public MoneyBillTimeTree() : base(MoneyBillAggregator)
        {
        }

        private static MoneyBill MoneyBillAggregator(MoneyBill total, MoneyBill newEntry)
        {
            total.amount += newEntry.amount;
            return total;
        }
    }
}
