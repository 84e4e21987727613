/*
 * Adds named double values to a dictionary of formula arguments.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
	public interface IFormulaArgumentsProvider
	{
		void GetFormulaArguments(IDictionary<string, double> arguments);
	}
}
