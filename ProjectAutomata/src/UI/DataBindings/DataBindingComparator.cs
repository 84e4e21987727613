/*
 * Turns two bound values into one bool that other bindings can read. Each BoundFieldProperty pulls
 * a value from its binding's cachedObject, either the object itself or one field or property of
 * it. targetObject then combines the pair according to comparisonMode and can negate the result.
 * targetType reports bool, which matches the value targetObject returns.
 */
using System;
using UnityEngine;

namespace UI.DataBindings
{
    public class DataBindingComparator : DataBinding
    {
        /// <summary>
        /// One side of the comparison. The value comes from `binding` alone when isDirectBinding is
        /// set; otherwise fieldProperty is read off the binding's object.
        /// </summary>
        [Serializable]
        public class BoundFieldProperty
        {
            public DataBinding binding;
            public SerializableFieldPropertyInfo fieldProperty;
            public bool isDirectBinding;
            public SerializableType fieldPropertyType;

            public object targetObject
            {
                get
                {
                    // An unassigned binding yields null instead of a value.
                    if (binding == null)
                    {
                        return null;
                    }

                    if (!isDirectBinding)
                    {
                        return fieldProperty.ExtractValue(binding.cachedObject);
                    }
                    else
                    {
                        return binding.cachedObject;
                    }
                }
            }
        }

        public enum ComparisonMode : int
        {
            LESS_THAN,
            GREATHER_THAN,
            EQUALS,
            LEQUAL_THAN,
            GEQUAL_THAN,
            OR,
            AND
        }

        public string variableName;
        public BoundFieldProperty fieldProperty1;
        public BoundFieldProperty fieldProperty2;
        public ComparisonMode comparisonMode;
        public bool invertResult;

        public override string dataBindingName
        {
            get { return "Comparator " + variableName; }
        }

        public override SerializableType targetType
        {
            // The Type-to-SerializableType cache hands back the wrapper for bool, so leaves that
            // check types see this binding as a bool source.
            get { return ReflectionSerializableCache<System.Type, SerializableType>.Get(typeof(bool)); }
        }

        protected override object targetObject
        {
            get
            {
                // A side with no holder or no binding counts as null. With both sides unset,
                // EQUALS therefore compares null with null and gives true.
                var v1 = fieldProperty1 == null || fieldProperty1.binding == null ? null : fieldProperty1.targetObject;
                var v2 = fieldProperty2 == null || fieldProperty2.binding == null ? null : fieldProperty2.targetObject;
                var returnValue = false;
                switch (comparisonMode)
                {
                    case ComparisonMode.EQUALS:
                        // Static object.Equals treats two nulls as equal and otherwise calls
                        // v1.Equals(v2). Two boxed ints 3 and 3 compare equal even though they are
                        // different boxes.
                        returnValue = Equals(v1, v2);
                        break;
                    case ComparisonMode.OR:
                        // For OR and AND, both sides are unboxed as bool.
                        returnValue = (bool) v1 || (bool) v2;
                        break;
                    case ComparisonMode.AND:
                        returnValue = (bool) v1 && (bool) v2;
                        break;
                }

                // Negation comes after the mode is applied. For example, EQUALS on 1 and 2 gives
                // false, and with invertResult set the binding reads true.
                if (invertResult)
                {
                    returnValue = !returnValue;
                }

                return returnValue;
            }
        }
    }
}
