/*
 * Wraps one possible outcome of a dynamic world event for display. The constructor builds effect
 * view models from the outcome's event data at the current difficulty, followed by the outcome's
 * additional effects. The description names the outcome's event, marked stronger or weaker by its
 * effect modifier.
 */
using System.Collections.Generic;
using System.Linq;
using SVGImporter;

namespace ProjectAutomata {
public class WorldEventResultViewModel {
    public WorldEventResultViewModel(DynamicWorldEventData.
            DynamicWorldEventEffect result,
            WorldEventManagerViewModel parentViewModel) {
        _result = result;
        _localizations = parentViewModel.uiLocalizedText;

        effects = new List<WorldEventEffectViewModel>();
        if (result.eventData) {
            // Base effects come from the event data's difficulty entry chosen by the game
            // parameters' current event difficulty. They are skipped when the outcome has no event
            // data.
            effects.AddRange(result.eventData.GetDifficulty(
                            ManagerBehaviour<GameParametersManager>.instance
                            .difficulty.eventDifficulty).effects.Select(e =>
                            new WorldEventEffectViewModel(null, e,
                                result.eventData, null, parentViewModel)));
        }

        // Additional effects are always appended, even when eventData is null.
        effects.AddRange(result.additionalEffects.Select(e =>
                    new WorldEventEffectViewModel(null, e,
                        result.eventData, null, parentViewModel)));
    }

    public List<WorldEventEffectViewModel> effects {
        get; set;
    }
    private DynamicWorldEventData.DynamicWorldEventEffect _result;
    private WorldEventManagerViewModel.UiLocalizedText _localizations;
    public bool noEffect {
        get {
            return _result.noEffect;
        }
    }
    public string description {
        get {
            // No-effect outcomes and outcomes without event data get an empty description.
            if (_result.noEffect || !_result.eventData) {
                return "";
            }

            // With effectModifier 1.5 the stronger format gives "Name (Stronger)", with 0.5 the
            // weaker format applies, and at exactly 1 the plain name is returned.
            if (_result.effectModifier > 1) {
                return string.Format(_localizations.stronger,
                        _result.eventData.eventName);
            } else if (_result.effectModifier < 1) {
                return string.Format(_localizations.weaker,
                        _result.eventData.eventName);
            }
            return _result.eventData.eventName;
        }
    }
}
}
