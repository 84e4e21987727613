/*
 * Flags that change a contract offer, where Default is 0 and sets no flag.
 */
using System;

namespace ProjectAutomata
{
    [Flags]
    public enum OfferContractOptions
    {
        Default = 0,
        AnyProduct = 1 << 0,
        IgnoreMinPlayerCountWithUnlock = 1 << 1,
    }
}
