/*
 * Flags that choose sorted or unsorted bills, and no value is defined as zero.
 */
using System;

namespace ProjectAutomata
{
    [Flags]
    public enum MoneyAgentGetBillsOptions
    {
        SORTED = 1 << 0,
        UNSORTED = 1 << 1,
    }
}
