/*
 * Maps a bound float linearly onto an Image's fill amount between min and max.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Leafs/Percentage Image Fill Leaf")]
    public class DataBindingPercentageImageFillLeaf : DataBindingLeaf {
        public float min;
        public float max = 1;

        public Image image;

        public void OnValidate() {
            if(image == null)
                image = GetComponent<Image>();
        }

        protected override void UpdateLeaf() {
            if(dataBinding == null || dataBinding.cachedObject == null) return;

            // For example, min 0, max 200 and value 50 give 0.25. Values outside the range fall
            // outside 0 to 1, and equal min and max make the divisor zero.
            image.fillAmount = ((float)cachedObject - min) / (max - min);
        }

        public override bool AcceptsType(Type type) {
            return typeof(float).IsAssignableFrom(type);
        }
    }
}
