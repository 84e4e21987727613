/*
 * Matches game-action events that place a building, optionally narrowed to one building prefab or
 * to a building category; with both filters unset, any building placement passes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata {
	[CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Building Placed")]
	public class BuildingPlacedCondition : HelpCondition<GameActionPerformedEvent> {
		[GameDataObjectProperty(typeof(Building))]
		public Building building;
		[GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
		public DataCategory category;

		protected override bool Handle(GameActionPerformedEvent e, IDictionary<string, object> arguments) {
			// Any other action type yields null here and the event is rejected.
			var buildingPlacedAction = e.action as BuildingPlacedGameAction;
			if (buildingPlacedAction == null) {
				return false;
			}
			// The building filter compares against the placed building's prefab, not the placed
			// building itself.
			if (building && buildingPlacedAction.building.prefab != building) {
				return false;
			}
			
			if (category && !buildingPlacedAction.building.category.IsInCategory(category)) {
				return false;
			}

			return true;
		}
	}
}
