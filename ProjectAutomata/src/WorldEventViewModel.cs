/*
 * Defines the base for world event view models, reading name, icon, description and type from the
 * event's data, with a null result when the event or data is missing. The difficulty flags and
 * effect flags are derived from eventType and the effects list. Result and objective members
 * return empty defaults that subclasses can override, and subclasses must implement MoveCamera.
 */
using System.Collections.Generic;
using SVGImporter;

namespace ProjectAutomata {
public abstract class WorldEventViewModel {
    protected WorldEventViewModel(WorldEventBase worldEvent) {
        this.worldEvent = worldEvent;
    }
    public WorldEventBase worldEvent {
        get; set;
    }

    public virtual string eventName {
        get {
            return worldEvent?.data?.eventName;
        }
    }

    public virtual SVGAsset icon {
        get {
            return worldEvent?.data?.icon;
        }
    }

    public virtual string eventDescription {
        get {
            return worldEvent?.data?.description;
        }
    }

    public virtual WorldEventType eventType {
        get {
            // The type falls back to Good when there is no event or its data is not
            // StaticWorldEventData, so easy is true in that case.
            return worldEvent?.GetData<StaticWorldEventData>()?.type ??
                WorldEventType.Good;
        }
    }

    public bool easy {
        get {
            return eventType == WorldEventType.Good;
        }
    }

    public bool medium {
        get {
            return eventType == WorldEventType.Neutral;
        }
    }

    public bool hard {
        get {
            return eventType == WorldEventType.Bad;
        }
    }

    /// <summary>
    /// Only the first effect's multiplier is checked. For example, a first effect at 1.2 marks the
    /// whole event as enhanced.
    /// </summary>
    public bool enhancedEffects {
        get {
            return effects.Count > 0 && effects[0].effect.modifierMultiplier > 1;
        }
    }

    public bool weakenedEffects {
        get {
            return effects.Count > 0 && effects[0].effect.modifierMultiplier < 1;
        }
    }

    public bool hasEffects {
        get {
            return effects.Count > 0;
        }
    }

    public List<WorldEventEffectViewModel> effects { get; } =
        new List<WorldEventEffectViewModel>();

    public bool expanded { get; set; }

    /// <summary>
    /// Base defaults report no results and no objectives. Subclasses that have them override these.
    /// </summary>
    public virtual bool hasResults {
        get { return false; }
    }

    public virtual WorldEventResultViewModel positiveResult {
        get { return null; }
    }

    public virtual WorldEventResultViewModel negativeResult {
        get { return null; }
    }

    public virtual bool hasObjectives {
        get { return false; }
    }

    public virtual WorldEventObjectiveViewModel objective {
        get { return null; }
    }

    public abstract void MoveCamera();
}
}
