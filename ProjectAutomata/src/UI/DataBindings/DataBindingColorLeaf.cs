/*
 * Drives a UI Graphic's color from a bound Color value; AcceptsType limits binding to Color
 * sources, which keeps the cast in UpdateLeaf valid.
 */
using System;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;

namespace UI.DataBindings
{
    [AddComponentMenu("DataBindings/Leafs/Color Leaf")]
    public class DataBindingColorLeaf : DataBindingLeaf
    {
        public Graphic graphic;

        /// <summary>
        /// When graphic is left unset, fills it in the editor from a Graphic on the same
        /// GameObject.
        /// </summary>
        public void OnValidate()
        {
            if (graphic == null)
            {
                graphic = GetComponent<Graphic>();
            }
        }

        protected override void UpdateLeaf()
        {
            if (dataBinding == null || dataBinding.cachedObject == null)
            {
                return;
            }
            graphic.color = (Color)cachedObject;
        }

        public override bool AcceptsType(Type type)
        {
            return typeof(Color).IsAssignableFrom(type);
        }
    }
}
