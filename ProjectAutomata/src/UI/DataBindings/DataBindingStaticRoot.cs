/*
 * Root binding with three modes chosen by two flags. It can bind a serialized Unity object, a
 * public static field or property of staticType read with no instance, or staticType itself, which
 * has a type but no object. The displayed name, the reported type and the members offered to child
 * bindings all follow the active mode. bindingName, when set, is appended to the name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ProjectAutomata;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UI.DataBindings {
    [AddComponentMenu("DataBindings/Roots/Static Root")]
    public class DataBindingStaticRoot : DataBinding {
        public Object boundObject;
        public SerializableType staticType;
        public SerializableFieldPropertyInfo staticFieldProperty;
        /// <summary>
        /// Only consulted when isBindingToStaticFieldProperty is set; it selects the type itself
        /// instead of one of its members.
        /// </summary>
        public bool isStaticDirectBinding;
        public bool isBindingToStaticFieldProperty;
        /// <summary>
        /// An optional suffix that separates otherwise identical names.
        /// </summary>
        public string bindingName;

        public override SerializableType targetType {
            get {
                if(isBindingToStaticFieldProperty) {
                    if(isStaticDirectBinding) {
                        // Direct binding reports the static type itself.
                        return staticType;
                    } else
                        return ReflectionSerializableCache<Type, SerializableType>.Get(staticFieldProperty.fieldPropertyType);
                }
                // Object mode reads the runtime type of boundObject, so boundObject must be
                // assigned.
                return ReflectionSerializableCache<Type, SerializableType>.Get(boundObject.GetType());
            }
        }

        public override string dataBindingName {
            get {
                if(isBindingToStaticFieldProperty) {
                    // The name is empty until the active static mode has its type and, when
                    // needed, its member.
                    if(staticType == null || staticType.IsNull() || (!isStaticDirectBinding && (staticFieldProperty == null || staticFieldProperty.IsNull()))) {
                        return "";
                    }
                    if(isStaticDirectBinding) {
                        return staticType.typeName + " ( " + targetType.typeName + ")" + (string.IsNullOrEmpty(bindingName) ? "" : " - " + bindingName);
                    } else
                        return staticType.typeName + "." + staticFieldProperty.fieldPropertyName + " ( " + targetType.typeName + ")" + (string.IsNullOrEmpty(bindingName) ? "" : " - " + bindingName);
                }
                if(boundObject == null) {
                    return "";
                }
                return boundObject.name + " ( " + targetType.typeName + ")" + (string.IsNullOrEmpty(bindingName) ? "" : " - " + bindingName);
            }
        }

        protected override object targetObject {
            get {
                if(isBindingToStaticFieldProperty) {
                    if(isStaticDirectBinding) {
                        // A direct static binding has no instance, so the object is null and only
                        // the type carries information.
                        return null;
                    } else {
                        // The member is static, so it is read with a null instance.
                        return staticFieldProperty.ExtractValue(null);
                    }
                }

                return boundObject;
            }
        }

        public override IEnumerable<SerializableFieldPropertyInfo> GetTargetFieldProperties() {
            if(isBindingToStaticFieldProperty) {
                if(staticType == null || staticType.IsNull()) return new SerializableFieldPropertyInfo[0];
                var flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.GetField | BindingFlags.GetProperty;
                // Lists only public static fields and properties of staticType; Union drops
                // duplicates.
                return staticType.type.GetFields(flags).Select(SerializableFieldPropertyInfo.Get).Union(staticType.type.GetProperties(flags).Select(SerializableFieldPropertyInfo.Get));
            } else {
                // Object mode uses the base listing.
                return base.GetTargetFieldProperties();
            }
        }
    }
}
