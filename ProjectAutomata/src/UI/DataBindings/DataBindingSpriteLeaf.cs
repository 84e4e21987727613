/*
 * Shows a bound Sprite or ThemedSprite on a UI Image.
 */
using System;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Leafs/Sprite Leaf")]
    public class DataBindingSpriteLeaf : DataBindingLeaf {
        public Image image;

        public void OnValidate() {
            if(image == null)
                image = GetComponent<Image>();
        }

        protected override void UpdateLeaf() {
            if(dataBinding == null || dataBinding.cachedObject == null) return;
            // A themed sprite is cast to its own type before assignment. Any other value is cast
            // to Sprite, which throws if it is neither type.
            if(cachedObject is ThemedSprite) {
                image.sprite = (ThemedSprite)cachedObject;
            } else {
                image.sprite = (Sprite)cachedObject;
            }
        }

        public override bool AcceptsType(Type type) {
            // Accepts both sprite kinds that UpdateLeaf can assign.
            return typeof(Sprite).IsAssignableFrom(type) || typeof(ThemedSprite).IsAssignableFrom(type)
                ;
        }
    }
}
