/*
 * Serializable lists of recipes, buildings, vehicles and products for a world event effect.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
	[Serializable]
	public struct WorldEventEffectBuildSettings
	{
		public IList<Recipe> recipes;
		public IList<Building> buildings;
		public IList<Vehicle> vehicles;
		public IList<ProductDefinition> products;
	}
}
