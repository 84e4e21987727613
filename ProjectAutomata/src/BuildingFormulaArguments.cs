using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// This struct represents the arguments for formula-driven costs related to buildings.
	/// </summary>
    public struct BuildingFormulaArguments : IFormulaArgumentsProvider 
    {
	    public double buildingCost;
	    /// <summary>
	    /// The cost is copied once at construction. Later changes to baseCost are not seen.
	    /// </summary>
	    public BuildingFormulaArguments(Building building)
	    {
		    buildingCost = building.baseCost;
	    }
	    
	    public void GetFormulaArguments(IDictionary<string, double> arguments)
	    {
		    // The key must match the variable name that cost formulas use.
		    arguments["buildingCost"] = buildingCost;
	    }
    }
}
