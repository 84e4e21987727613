/*
 * Provider for formulas without variables: it writes no entries into the dictionary.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public struct NoFormulaArgs : IFormulaArgumentsProvider
    {
        public void GetFormulaArguments(IDictionary<string, double> arguments)
        {
        }
    }
}
