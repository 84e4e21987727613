/*
 * Root binding whose target is a serialized Unity object; it reports that object's runtime type
 * and is named after the object.
 */
using System;
using ProjectAutomata;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Roots/Global DataBinding")]
    public class GlobalDataBinding : DataBinding {
        public Object boundObject;

        public override SerializableType targetType {
            // Reads boundObject's runtime type, so boundObject must be assigned.
            get { return ReflectionSerializableCache<Type, SerializableType>.Get(boundObject.GetType()); }
        }

        public override string dataBindingName {
            get {
                if(boundObject == null) {
                    return "";
                }
                // For example, an object named Panel whose type name is T gives "Panel ( T)".
                return boundObject.name + " ( " + targetType.typeName + ")";
            }
        }

        protected override object targetObject {
            get { return boundObject; }
        }
    }
}
