/*
 * Exposes a factory's production progress and a banded pollution label to the UI. Both values come
 * from the view's recipe user and building, and fall back to zero progress or the "none" text when
 * these are absent.
 */
namespace ProjectAutomata {
	/// <summary>
	/// An UI view for <see cref="Factory"/> components (for use in Views property!).
	/// </summary>
	[LocalizedType]
	public class FactoryUIView : RecipeUserUIView {

		public Factory factory => recipeUser as Factory;
		
		private LazyComponentRef<PolluterBuilding> _polluter;
		
		public float currentProgress {
			get {
				if (!factory) {
					return 0;
				}
				return factory.currentProgress;
			}
		}

		#region UI properties

		[UnityEngine.Header("Pollution levels text")]
		public string pollutionLevelNone;
		public string pollutionLevelLow;
		public string pollutionLevelMedium;
		public string pollutionLevelHigh;
		public string pollutionLevelVeryHigh;
		
		public string pollutionGeneratedLevel {
			get {
				var pollutionAmount = 0f;
				// The pollution lookup runs only when the building passes this state-flag check.
				// Otherwise the amount stays 0 and the None text is returned.
				if (building && building.IsStateFlagSet(BuildingStateFlags.UserEnabled | BuildingStateFlags.RequirementsMet | BuildingStateFlags.IsWorking)) {
					pollutionAmount = _polluter.Get(building)?.pollutionAmount ?? 0f;
				}
				// Bands are tested from the highest down with strict comparisons. For example,
				// 0.09 fails the first test and returns High, and exactly 0.065 falls through to
				// Low.
				if (pollutionAmount > 0.1f) {
					return pollutionLevelVeryHigh;
				}
				if (pollutionAmount > 0.08f) {
					return pollutionLevelHigh;
				}
				if (pollutionAmount > 0.065f) {
					return pollutionLevelMedium;
				}
				if (pollutionAmount > 0) {
					return pollutionLevelLow;
				}
				return pollutionLevelNone;
			}
		}
		
		#endregion
		
	}
}
