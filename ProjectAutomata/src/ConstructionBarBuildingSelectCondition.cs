/*
 * Matches the selection of a building in the construction bar, optionally narrowed to one building
 * or a building category; unset filters are skipped, so with neither set any selection passes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata {
	[CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Construction Bar Building Select")]
	public class ConstructionBarBuildingSelectCondition : HelpCondition<ConstructionBarBuildingSelectEvent> {
		[GameDataObjectProperty(typeof(Building))]
		public Building building;
		[GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
		public DataCategory category;
		
		protected override bool Handle(ConstructionBarBuildingSelectEvent e, IDictionary<string, object> arguments) {
			if (building && e.building != building) return false;
			// When both filters are set, the building must match and also lie in the category.
			if (category && !e.building.category.IsInCategory(category)) return false;
			return true;
		}
	}
}
