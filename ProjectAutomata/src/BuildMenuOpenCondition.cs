/*
 * Matches a build-menu-open event against up to three optional filters: the command that opened
 * the menu, a building category, and whether every listed building is locked. Each filter left
 * unset is skipped, and the event passes only if every set filter passes.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace ProjectAutomata {
	[CreateAssetMenu(fileName = "New Help Condition", menuName = "Rise of Industry/Help/Conditions/Build Menu Open")]
	public class BuildMenuOpenCondition : HelpCondition<BuildMenuOpenEvent> {
		[GameDataObjectProperty(typeof(ConstructionBarCommand))]
		public ConstructionBarCommand[] commands;
		[GameDataObjectProperty(typeof(DataCategory), "buildingCategories")]
		public DataCategory buildingCategory;
		public bool allLocked;
		

		protected override bool Handle(BuildMenuOpenEvent e, IDictionary<string, object> arguments) {
			// A null or empty commands array means any command matches.
			if (commands != null && commands.Length != 0) {
				if (!commands.Contains(e.command)) return false;
			}

			if (buildingCategory) {
				// Passes if at least one listed building is in the category, so an empty building
				// list fails here.
				if (e.buildings.All(b => !b.building.category.IsInCategory(buildingCategory))) {
					return false;
				}
			}

			if (allLocked) {
				// Any on an empty list is false, so an empty menu counts as all locked.
				if (e.buildings.Any(b => !b.isLocked)) return false;
			}

			return true;
		}
	}
}
