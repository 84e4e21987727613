/*
 * Shows a bound SVGAsset or ThemedSVGAsset on an SVGImage.
 */
using System;
using ProjectAutomata;
using SVGImporter;
using UnityEngine;

namespace UI.DataBindings{
    [AddComponentMenu("DataBindings/Leafs/SVG Leaf")]
    public class DataBindingSVGLeaf : DataBindingLeaf {

        public SVGImage image;

        public void OnValidate() {
            if(image == null) image = GetComponent<SVGImage>();
        }

        protected override void UpdateLeaf() {
            if(dataBinding == null || dataBinding.cachedObject == null) return;
            // A themed asset is cast to its own type before assignment. Any other value is cast to
            // SVGAsset, which throws if it is neither type.
            if(cachedObject is ThemedSVGAsset) {
                image.vectorGraphics = (ThemedSVGAsset)cachedObject;
            } else {
                image.vectorGraphics = (SVGAsset)cachedObject;
            }
        }

        public override bool AcceptsType(Type type) {
            // Accepts both asset kinds that UpdateLeaf can assign.
            return typeof(SVGAsset).IsAssignableFrom(type) || typeof(ThemedSVGAsset).IsAssignableFrom(type)
                ;
        }
    }
}
