/*
 * Shows a bound Texture or ThemedTexture on a RawImage.
 */
using System;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Leafs/UGUI Texture Leaf")]
    public class DataBindingUGUITextureLeaf : DataBindingLeaf {
        public RawImage image;

        public void OnValidate() {
            if(image == null)
                image = GetComponent<RawImage>();
        }

        protected override void UpdateLeaf() {
            if(dataBinding == null || dataBinding.cachedObject == null) return;
            // A themed texture is cast to its own type before assignment. Any other value is cast
            // to Texture, which throws if it is neither type.
            if(cachedObject is ThemedTexture) {
                image.texture = (ThemedTexture)cachedObject;
            } else {
                image.texture = (Texture)cachedObject;
            }
        }

        public override bool AcceptsType(Type type) {
            // Accepts both texture kinds that UpdateLeaf can assign.
            return typeof(Texture).IsAssignableFrom(type) || typeof(ThemedTexture).IsAssignableFrom(type)
                ;
        }
    }
}
