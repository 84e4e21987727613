/*
 * Turns the bound value into a boolean and applies it by activating a GameObject, enabling a
 * component or swapping an SVG asset. In BOOL mode the boolean is the bound bool, or valueOnNull
 * when nothing is bound. In NOTNULL mode it is whether anything is bound. Start applies the value
 * once right away.
 */
using System;
using ProjectAutomata;
using SVGImporter;
using UnityEngine;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Leafs/Toggle leaf")]
    public class DataBindingToggleLeaf : DataBindingLeaf {
        [Header("Toggle")]
        public BindType bindType;
        public ToggleType toggleType;
        public bool valueOnNull;

        [Header("Enable/Disable")]
        public GameObject enableDisableTarget;
        public Behaviour enableDisableComponentTarget;
        public bool switchEnableDisable;

        [Header("SVG")]
        public SVGImage svgTarget;
        public SVGAsset svgdisplayOnTrue;
        public SVGAsset svgdisplayOnFalse;

        public enum BindType {
            EnableDisable, Svg, EnableDisableComponent
        }

        public enum ToggleType {
            BOOL, NOTNULL
        }

        public override bool randomUpdateOffset {
            get { return false; }
        }

        public void Start() {
            UpdateLeaf();
        }

        protected override void UpdateLeaf() {
            var value = false;

            if(toggleType == ToggleType.BOOL) {
                if(cachedObject == null) {
                    value = valueOnNull;
                } else {
                    // The cast throws if a BOOL-mode value is not a bool.
                    value = (bool) cachedObject;
                }
            } else {
                value = (cachedObject != null);
            }

            switch(bindType) {
                case BindType.EnableDisable:
                    // Active-state changes happen only in play mode.
                    if(!Application.isPlaying) return;
                    // switchEnableDisable inverts the value, so true deactivates.
                    if(switchEnableDisable)
                        value = !value;

                    // Applied only when there is no parent or the parent is active in the
                    // hierarchy; otherwise the target keeps its state until a later update.
                    if(transform.parent == null || transform.parent.gameObject.activeInHierarchy) enableDisableTarget.SetActive(value);
                    break;
                case BindType.EnableDisableComponent:
                    
                    if(!Application.isPlaying) return;
                    if(switchEnableDisable)
                        value = !value;
                    
                    if(transform.parent == null || transform.parent.gameObject.activeInHierarchy) enableDisableComponentTarget.enabled = value;
                    
                    break;
                case BindType.Svg:
                    // SVG swapping also runs outside play mode.
                    svgTarget.vectorGraphics = value ? svgdisplayOnTrue : svgdisplayOnFalse;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override bool AcceptsType(Type type) {
            // NOTNULL mode accepts any type because only null-ness is tested.
            if(toggleType != ToggleType.BOOL) return true;
            return typeof(bool).IsAssignableFrom(type);
        }
    }
}
