/*
 * Turns IsRequirementMetDelayed into a grace period. The requirement stays met until more than
 * daysDelay days have passed since the check last succeeded or since OnCreated, which must run
 * first because it sets _timeManager.
 */
namespace ProjectAutomata {
    public abstract class BuildingRequirementDelayed : BuildingRequirement, IBuildingCreatedCallbackReceiver {
        public int daysDelay;
        protected abstract bool IsRequirementMetDelayed();

        private GameDate _lastCheckDate = GameDate.MIN_DATE;
        private TimeManager _timeManager;

        public sealed override bool IsRequirementMet() {
            if (IsRequirementMetDelayed()) {
                _lastCheckDate = TimeManager.instance.today;
                return true;
            }

            // E.g. with daysDelay 3 and the last success on day 10: day 13 gives 3 and passes, day
            // 14 fails.
            return (_timeManager.today - _lastCheckDate).CountDays() <= daysDelay;
        }

        public void OnCreated(Building building) {
            _timeManager = TimeManager.instance;
            _lastCheckDate = _timeManager.today;
        }
    }
}
