/*
 * Runtime instance of an event definition: Randomize rolls its duration, target seeds and effect
 * modifiers, Apply and Revert pass each effect its resolved target, and GetFormattedDescription
 * fills the definition's text placeholders. Targets and effects are linked by id. The description
 * is built once and cached, and because it is not saved it is rebuilt after loading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameSpecialSerialized]
    public class PrAndMarketingEvent
    {
        [SavegameSerialized(isGameDataEntity = true)]
        private PrAndMarketingEventDefinition _definition;

        [SavegameSerialized]
        private int _duration;
        private string _description;
        /// <summary>
        /// Case-insensitive keys let a placeholder such as {Duration} match "duration"; the
        /// dictionary is reused and cleared after each build.
        /// </summary>
        private readonly Dictionary<string, string> _formatParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        [SavegameSerialized]
        private readonly List<PrAndMarketingEventTarget> _targets = new List<PrAndMarketingEventTarget>();
        [SavegameSerialized]
        private readonly List<PrAndMarketingEventEffect> _effects = new List<PrAndMarketingEventEffect>();

        public PrAndMarketingEvent()
        {
        }

        public PrAndMarketingEvent(PrAndMarketingEventDefinition definition)
        {
            _definition = definition;
        }

        public PrAndMarketingEventDefinition definition => _definition;

        public int duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public ReadOnlyList<PrAndMarketingEventTarget> targets => new ReadOnlyList<PrAndMarketingEventTarget>(_targets);

        public ReadOnlyList<PrAndMarketingEventEffect> effects => new ReadOnlyList<PrAndMarketingEventEffect>(_effects);

        public string GetFormattedDescription(SettlementBase settlement)
        {
            if (string.IsNullOrEmpty(_description))
                _description = BuildDescription(settlement);
            return _description;
        }

        private string BuildDescription(SettlementBase settlement)
        {
            GetFormatParameters(settlement, _formatParameters);
            var result = FormatDescription(_definition.eventDescription, _formatParameters);
            _formatParameters.Clear();
            return result;
        }

        /// <summary>
        /// Fills placeholder values: duration as a whole number, each target's display name under
        /// its id, and each effect's modifier as a positive percentage, e.g. a modifier of -0.25
        /// gives "25". A later id overwrites an earlier equal one.
        /// </summary>
        private void GetFormatParameters(SettlementBase settlement,
            Dictionary<string, string> formatParameters)
        {
            formatParameters["duration"] = _duration.ToString();

            foreach (var target in _targets)
                formatParameters[target.id] = target.GetTargetObjectName(settlement);

            foreach (var effect in _effects)
                formatParameters[effect.id] =
                    Mathf.Abs(Mathf.RoundToInt(100f * effect.modifier)).ToString();
        }

        /// <summary>
        /// Scans for {name} pairs from left to right. Known names are replaced and unknown or empty
        /// ones are left in place and skipped. For example, "for {duration}" with a duration of 3
        /// becomes "for 3".
        /// </summary>
        private string FormatDescription(string description, Dictionary<string, string> formatParameters)
        {
            var index = 0;
            while (true)
            {
                index = description.IndexOf("{", index);
                if (index < 0)
                    break;

                var closingBraceIndex = description.IndexOf("}", index + 1);
                // An opening brace with no closing brace ends the scan and leaves the rest of the
                // text as it is.
                if (closingBraceIndex < 0)
                    break;

                var parameterName = description.Substring(index + 1, closingBraceIndex - index - 1);
                if (string.IsNullOrEmpty(parameterName) || !formatParameters.TryGetValue(parameterName, out var parameterValue))
                {
                    index = closingBraceIndex + 1;
                    continue;
                }

                description = description.Remove(index, closingBraceIndex - index + 1);
                description = description.Insert(index, parameterValue);
                // Resuming after the inserted value stops braces inside a value from being read as
                // placeholders.
                index += parameterValue.Length;
            }

            return description;
        }

        /// <summary>
        /// Adds one target per target definition and one effect per effect definition. Each target
        /// gets a non-negative random seed that its type later uses to pick the target object.
        /// </summary>
        public void Randomize(SettlementBase settlement)
        {
            _duration = _definition.duration.RandomInRange();

            foreach (var definition in _definition.targets)
            {
                var seed = UnityEngine.Random.Range(0, int.MaxValue);
                var target = new PrAndMarketingEventTarget(definition.id, definition.type, seed);
                _targets.Add(target);
            }

            foreach (var definition in _definition.effects)
            {
                // Definition modifiers are whole percentages, so a rolled 25 becomes 0.25.
                var modifier = 0.01f * definition.modifier.RandomInRange();
                var effect = new PrAndMarketingEventEffect(definition.id, definition.target, definition.type, modifier);
                _effects.Add(effect);
            }
        }

        public void Apply(SettlementBase settlement, IActor actor, bool isLoadedFromSavegame)
        {
            foreach (var effect in _effects)
            {
                // On savegame load, only effects whose type sets applyOnLoad are re-applied.
                if (isLoadedFromSavegame && !effect.type.applyOnLoad)
                    continue;

                var target = FindTarget(effect.target);
                effect.Apply(settlement, actor, target);
            }
        }

        /// <summary>
        /// Reverts every effect, including any that were skipped on load.
        /// </summary>
        public void Revert(SettlementBase settlement, IActor actor)
        {
            foreach (var effect in _effects)
            {
                var target = FindTarget(effect.target);
                effect.Revert(settlement, actor, target);
            }
        }

        /// <summary>
        /// An empty id means the effect has no target, so it gets null; an id not among the targets
        /// throws. Matching ignores case.
        /// </summary>
        private PrAndMarketingEventTarget FindTarget(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            foreach (var target in _targets)
                if (string.Equals(target.id, id, StringComparison.OrdinalIgnoreCase))
                    return target;

            throw new InvalidOperationException();
        }
    }
}
