/*
 * Copies the normal, hover and click colors of a bound UIColorVariationProvider's variation 0 into
 * a VisualController.
 */
using System;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Leafs/UI Color Leaf")]
    public class DataBindingUIColorLeaf : DataBindingLeaf {
        public VisualController controller;
        
        public void OnValidate() {
            if(controller == null)
                controller = GetComponent<VisualController>();
        }

        protected override void UpdateLeaf() {
            if(dataBinding == null || dataBinding.cachedObject == null) return;
            // The cast throws for other types; AcceptsType admits only UIColorVariationProvider
            // types.
            var colorVariation = (UIColorVariationProvider) cachedObject;

            // Variation 0 is requested with a null second argument, once for each of the three
            // colors.
            controller.NormalColor = colorVariation.GetVariation(0, null).normal;
            controller.HoverColor = colorVariation.GetVariation(0, null).hover;
            controller.ClickColor = colorVariation.GetVariation(0, null).click;
        }
        
        public override bool AcceptsType(Type type) {
            return typeof(UIColorVariationProvider).IsAssignableFrom(type);
        }
    }
}
