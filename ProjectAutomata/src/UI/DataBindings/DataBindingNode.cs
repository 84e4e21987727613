/*
 * Binds to one member of another binding's cached object. The node reads bindingField from
 * parentBinding's current value, reports the member's type, and names itself by extending the
 * parent's name with an arrow.
 */
using System;
using ProjectAutomata;
using UnityEngine;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Roots/Node")]
    public class DataBindingNode : DataBinding {
        [HideInInspector]
        public DataBinding parentBinding;
        [HideInInspector]
        public SerializableFieldPropertyInfo bindingField;

        protected override object targetObject {
            get {
                // The result is null when the parent, the member or the parent's cached value is
                // missing, so a chain of nodes yields null from its first gap onward.
                if(parentBinding == null || bindingField == null || bindingField.IsNull() || parentBinding.cachedObject == null) return null;
                return bindingField.ExtractValue(parentBinding.cachedObject);
            }
        }

        public override SerializableType targetType {
            get {
                if(bindingField == null) return null;
                return ReflectionSerializableCache<Type, SerializableType>.Get(bindingField.fieldPropertyType);
            }
        }

        public override string dataBindingName {
            get {
                try {
                    if(parentBinding == null || bindingField == null || bindingField.IsNull()) return "";
                    // For example, a parent named Root and a member gold of type Int32 give "Root
                    // -> gold (Int32)".
                    return parentBinding.dataBindingName + " -> " + bindingField.fieldPropertyName + " (" + bindingField.fieldPropertyType.Name + ")";
                } catch(Exception ex) {
                    // Any exception while building the name is logged against this component and
                    // shown as "ERROR".
                    Debug.LogException(ex, this);
                    return "ERROR";
                }
            }
        }
    }
}
