using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Inherit and modify values with this class.
    /// BuildingPollutionColorModifier is implemented for simple color changes under specific pollution amount.
    /// If you want more complex effect (eg. changing material or using shaders pass those internally to whatever class you need)
    /// </summary>
    public abstract class BuildingPollutionVisualModifier : ScriptableObject
    {
        /// <summary>
        /// Derived modifiers read this value. The color modifier shown does not use it.
        /// </summary>
        public float pollutionThreshold;

        public abstract void Apply(Building building);
        public abstract void Reset(Building building);
    }
}
