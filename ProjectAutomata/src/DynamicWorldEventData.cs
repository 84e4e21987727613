/*
 * Authored data for a dynamic world event: technology catalysts, a positive and a negative
 * outcome, an objective asset and a duration in days. Each outcome can reference a static event,
 * add extra effects and scale effect strength and duration. Callers pick an outcome by passing a
 * DynamicEffectType to the accessor methods, and every accessor routes through GetEffect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ProjectAutomata {
    [CreateAssetMenu(menuName = "Project Automata/Dynamic World Event"), Serializable]
    [SavegameGameDataObject(gameDataType = "dynamicWorldEvents")]
    public class DynamicWorldEventData : WorldEventDataBase {
        #region Special Rules

        [Space(10)]
        public bool allCatalystTechnologiesRequired;
        [GameDataObjectProperty(typeof(TechTreeUnlock))]
        public List<TechTreeUnlock> catalystTechnologies;
        [Space(10)][Range(0, 3)] public int technologyTierCatalyst;
        #endregion

        [Header("Effects")] 
        public DynamicWorldEventEffect positiveEffect;
        public DynamicWorldEventEffect negativeEffect;

        [Header("Objective")]
        [GameDataObjectProperty(typeof(DynamicEventObjective))]
        public DynamicEventObjective objective;

        [Header("Event Duration")]
        public int durationInDays;
        
        [Serializable]
        public class DynamicWorldEventEffect {
            /// <summary>
            /// When set, HasEffect reports false for this outcome, although its other fields stay
            /// readable.
            /// </summary>
            public bool noEffect;

            [GameDataObjectProperty(typeof(StaticWorldEventData))]
            public StaticWorldEventData eventData;
            public List<WorldEventEffectData> additionalEffects;
            
            // any modifiers to the specified event or additional effects
            public float effectModifier = 1;
            public float durationModifier = 1;
        }

        public enum DynamicEffectType {
            POSITIVE, NEGATIVE
        }

        public bool HasEffect(DynamicEffectType effectType) {
            return !GetEffect(effectType).noEffect;
        }

        public StaticWorldEventData GetEvent(DynamicEffectType effectType) {
            return GetEffect(effectType).eventData;
        }
        public float GetDurationModifier(DynamicEffectType effectType) {
            return GetEffect(effectType).durationModifier;
        }
        /// <summary>
        /// Returns the outcome's own list rather than a copy, so changes a caller makes alter the
        /// asset's data.
        /// </summary>
        public List<WorldEventEffectData> GetAddionalEffects(DynamicEffectType effectType) {
            return GetEffect(effectType).additionalEffects;
        }
        public float GetEffectModifier(DynamicEffectType effectType) {
            return GetEffect(effectType).effectModifier;
        }

        /// <summary>
        /// POSITIVE selects positiveEffect; every other value selects negativeEffect, including an
        /// enum value cast from an undefined number.
        /// </summary>
        DynamicWorldEventEffect GetEffect(DynamicEffectType effectType) {
            switch (effectType) {
                case DynamicEffectType.POSITIVE:
                    return positiveEffect;
                default:
                    return negativeEffect;
            }
        }
    }
}
