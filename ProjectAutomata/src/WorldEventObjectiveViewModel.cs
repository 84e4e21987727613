/*
 * Wraps a dynamic event objective for display and builds its description lazily from the objective
 * and its event.
 */
using SVGImporter;

namespace ProjectAutomata {
public class WorldEventObjectiveViewModel {
    public WorldEventObjectiveViewModel(DynamicEventObjective objective,
            DynamicWorldEvent worldEvent) {
        _objective = objective;
        _worldEvent = worldEvent;
    }

    private DynamicEventObjective _objective;
    private DynamicWorldEvent _worldEvent;
    public string description {
        get {
            // An empty string counts as not yet computed, so a Description call that returns empty
            // is repeated on every read.
            if (string.IsNullOrEmpty(_description)) {
                _description = _objective.Description(_worldEvent);
            }
            return _description;
        }
    }

    private string _description = "";
}
}
