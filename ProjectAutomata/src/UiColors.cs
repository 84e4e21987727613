/*
 * Holds one theme's set of UI state colors and hands it out through the variation-provider
 * interface. The provider ignores seed and category and returns the same set on every call.
 * Theme.GetUIColorProvider finds these providers by key.
 */
using System;
using UnityEngine;


namespace ProjectAutomata {
    [Serializable]
    public class UIColorVariation {

        [Tooltip("The color of the ui elements in their normal state.")]
        public Color normal;

        [Tooltip("The color of the ui elements when hovered.")]
        public Color hover;

        [Tooltip("The color of the ui elements when being clicked (mouse down and hovered).")]
        public Color click;

        [Tooltip("The color of the ui elements when they are active.\n" +
                 "Used for elements that can be active (or selected). For example construction bar buttons.\n" +
                 "Typically will be the same as 'hover'.")]
        public Color active;

        [Tooltip("The color of the ui elements when they are inactive.\n" +
                 "Used for elements that can be active (or selected). For example construction bar buttons.\n" +
                 "Typically will be the same as 'normal'.")]
        public Color inactive;

        [Tooltip("The color of the ui elements that are disabled and can't be interacted with.")]
        public Color disabled;
    }

    [Serializable]
    public class UIColorVariationProvider : IVariationProvider<UIColorVariation>{
        public UIColorVariation colors;

        public UIColorVariation GetVariation(int seed = 0, VariationCategory category = null) {
            // Seed and category are ignored, so every caller shares this same instance.
            return colors;
        }
    }
}
