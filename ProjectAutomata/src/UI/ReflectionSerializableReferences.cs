/*
 * Keeps reflection members in a form Unity can serialize. Each wrapper stores assembly-qualified
 * type names and member names, then turns them back into a FieldInfo, PropertyInfo, MethodInfo or
 * Type on first use through ReflectionHelper, holding the result in a non-serialized field.
 * SerializableFieldPropertyInfo keeps its own static caches, so Get hands out one wrapper per
 * field or property. It reads values through a delegate compiled from an expression tree on the
 * first read. SerializableMethodInfo and SerializableType fill their strings in Init overrides of
 * their ReflectionSerializableCache base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Linq = System.Linq.Expressions;
using UnityEngine;
using UnityEngine.Rendering;

namespace UI
{
    [Serializable]
    public class SerializableFieldPropertyInfo
    {
        /// <summary>
        /// Process-wide caches keyed by the reflection object, created lazily by Initialize and
        /// never serialized; wrappers made by deserialization are not entered here.
        /// </summary>
        [NonSerialized]
        static Dictionary<FieldInfo, SerializableFieldPropertyInfo> _fieldCache = null;
        [NonSerialized]
        static Dictionary<PropertyInfo, SerializableFieldPropertyInfo> _propertyCache = null;

        /// <summary>
        /// isField, the declaring type's assembly-qualified name and the member name together
        /// identify the member.
        /// </summary>
        public bool isField = false;
        public string fqDeclaringTypeName = null;
        public string fieldPropertyName = null;

        /// <summary>
        /// Resolved from the stored names on demand; after deserialization these start null.
        /// </summary>
        [NonSerialized]
        FieldInfo _fieldInfo = null;
        [NonSerialized]
        PropertyInfo _propertyInfo = null;
        [NonSerialized]
        ValueReader _reader = null;

        static void Initialize()
        {
            if (_fieldCache == null)
            {
                _fieldCache = new Dictionary<FieldInfo, SerializableFieldPropertyInfo>();
            }
            if (_propertyCache == null)
            {
                _propertyCache = new Dictionary<PropertyInfo, SerializableFieldPropertyInfo>();
            }
        }

        /// <summary>
        /// A null field yields null. The first call for a given FieldInfo creates the wrapper, and
        /// every later call returns that same instance.
        /// </summary>
        public static SerializableFieldPropertyInfo Get(FieldInfo field)
        {
            if (field == null)
            {
                return null;
            }
            Initialize();
            if (!_fieldCache.TryGetValue(field, out SerializableFieldPropertyInfo cachedField))
            {
                cachedField = new SerializableFieldPropertyInfo(field);
                _fieldCache.Add(field, cachedField);
            }
            return cachedField;
        }

        public static SerializableFieldPropertyInfo Get(PropertyInfo property)
        {
            if (property == null)
            {
                return null;
            }
            Initialize();
            if (!_propertyCache.TryGetValue(property, out SerializableFieldPropertyInfo cachedField))
            {
                cachedField = new SerializableFieldPropertyInfo(property);
                _propertyCache.Add(property, cachedField);
            }
            return cachedField;
        }


        /// <summary>
        /// Reads the backing fields directly. On a deserialized wrapper this therefore stays null
        /// until something else has resolved the member, for example fieldPropertyType,
        /// ExtractValue or Validate.
        /// </summary>
        public SerializableType declaringType
        {
            get
            {
                if (isField && _fieldInfo != null)
                {
                    return ReflectionSerializableCache<Type, SerializableType>.Get(fieldInfo.DeclaringType);
                }
                else if (!isField && _propertyInfo != null)
                {
                    return ReflectionSerializableCache<Type, SerializableType>.Get(_propertyInfo.DeclaringType);
                }
                return null;
            }
        }

        /// <summary>
        /// Unlike declaringType, this goes through the resolving properties, so it triggers the
        /// name lookup.
        /// </summary>
        public Type fieldPropertyType
        {
            get
            {
                if (isField && fieldInfo != null)
                {
                    return fieldInfo.FieldType;
                }
                else if (!isField && propertyInfo != null)
                {
                    return propertyInfo.PropertyType;
                }
                return null;
            }
        }

        /// <summary>
        /// An empty identity returns null without a lookup. A failed lookup leaves the field null,
        /// so it is tried again on the next access.
        /// </summary>
        FieldInfo fieldInfo
        {
            get
            {
                if (IsNull())
                {
                    return null;
                }
                if (_fieldInfo == null)
                {
                    _fieldInfo = ReflectionHelper.GetFieldInfoFast(fqDeclaringTypeName, fieldPropertyName);
                }
                return _fieldInfo;
            }
        }

        PropertyInfo propertyInfo
        {
            get
            {
                if (IsNull())
                {
                    return null;
                }
                if (_propertyInfo == null)
                {
                    _propertyInfo = ReflectionHelper.GetPropertyInfoFast(fqDeclaringTypeName, fieldPropertyName);
                }
                return _propertyInfo;
            }
        }

        /// <summary>
        /// Private, so instances come from Get or from deserialization. DeclaringType is stored, so
        /// a public member inherited from a base class is recorded under that base.
        /// </summary>
        SerializableFieldPropertyInfo(FieldInfo fieldInfo)
        {
            if (fieldInfo == null)
            {
                throw new ArgumentNullException();
            }
            isField = true;
            fqDeclaringTypeName = fieldInfo.DeclaringType.AssemblyQualifiedName;
            fieldPropertyName = fieldInfo.Name;
        }

        SerializableFieldPropertyInfo(PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
            {
                throw new ArgumentNullException();
            }
            isField = false;
            fqDeclaringTypeName = propertyInfo.DeclaringType.AssemblyQualifiedName;
            fieldPropertyName = propertyInfo.Name;
        }

        /// <summary>
        /// The reader is built once per wrapper. When the member cannot be resolved, no reader
        /// exists and the result is null. target must be castable to the declaring type, or the
        /// cast in ReadValue throws.
        /// </summary>
        public object ExtractValue(object target)
        {
            if (_reader == null)
            {
                _reader = isField ? ValueReader.Create(fieldInfo) : ValueReader.Create(propertyInfo);
            }
            return _reader?.ReadValue(target);
        }

        /// <summary>
        /// Uses plain reflection; an unresolved member makes this do nothing.
        /// </summary>
        public void SetValue(object target, object value)
        {
            if (isField)
            {
                fieldInfo?.SetValue(target, value);
            }
            else
            {
                propertyInfo?.SetValue(target, value, null);
            }
        }

        /// <summary>
        /// Ordinal comparison of the three identity values, so two wrappers made separately for the
        /// same member compare equal.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            SerializableFieldPropertyInfo cachedFieldProperty = obj as SerializableFieldPropertyInfo;
            if (cachedFieldProperty == null)
                return false;
            if (this == cachedFieldProperty)
                return true;
            return
                isField == cachedFieldProperty.isField
                && string.Equals(fqDeclaringTypeName, cachedFieldProperty.fqDeclaringTypeName, StringComparison.Ordinal)
                && string.Equals(fieldPropertyName, cachedFieldProperty.fieldPropertyName, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return this.fieldPropertyName + " : " + this.fieldPropertyType?.Name;
        }

        public bool IsNull()
        {
            return string.IsNullOrEmpty(fqDeclaringTypeName) || string.IsNullOrEmpty(fieldPropertyName);
        }

        /// <summary>
        /// Logs at most one error, checked in this order: identity unset, member not found, then
        /// type rejected by typeValidator.
        /// </summary>
        public void Validate(GameObject context, Func<Type, bool> typeValidator = null)
        {
            if (IsNull())
            {
                Debug.LogError("Binding not initialized.", context);
            }
            else if ((isField == true && fieldInfo == null)
                || (isField == false && propertyInfo == null))
            {
                Debug.LogError("Null field. Field: '" + fieldPropertyName + "'. Type: '" + fqDeclaringTypeName + ".", context);
            }
            else if (typeValidator != null && !typeValidator(fieldPropertyType))
            {
                Debug.LogError("Binding cannot accept type: '" + fieldPropertyType.FullName + "'.", context);
            }
        }



        #region ValueReader Class
        /// <summary>
        /// Non-generic base, so callers can hold a reader without knowing the declaring and member
        /// types. Create builds the matching generic type and passes the member to its constructor:
        /// a float field x on class Foo gives ValueReader&lt;Foo, float&gt;.
        /// </summary>
        private abstract class ValueReader
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public abstract object ReadValue(object obj);

            public static ValueReader Create(PropertyInfo property)
            {
                if (property == null)
                {
                    return null;
                }
                return (ValueReader)Activator.CreateInstance(typeof(ValueReader<,>).MakeGenericType(property.DeclaringType, property.PropertyType), property);
            }

            public static ValueReader Create(FieldInfo field)
            {
                if (field == null)
                {
                    return null;
                }
                return (ValueReader)Activator.CreateInstance(typeof(ValueReader<,>).MakeGenericType(field.DeclaringType, field.FieldType), field);
            }
        }

        private class ValueReader<TInstance, TValue> : ValueReader
        {
            public ValueReader(FieldInfo field)
            {
                this.field = field;
            }

            public ValueReader(PropertyInfo property)
            {
                this.property = property;
            }

            public FieldInfo field { get; }
            public PropertyInfo property { get; }

            /// <summary>
            /// Exactly one of field and property is set, depending on which constructor ran;
            /// InitializeReflection throws if neither is set.
            /// </summary>
            public bool isFieldReader { get { return field != null; } }
            public bool isPropertyReader { get { return property != null; } }

            private Type _targetType;
            private Func<TInstance, TValue> _reader;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override object ReadValue(object obj)
            {
                // Casts the argument to TInstance and boxes the typed result for callers of the
                // base class.
                return ReadValue((TInstance)obj);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public TValue ReadValue(TInstance obj)
            {
                // Compilation is deferred to the first read instead of happening in Create.
                if (_reader == null)
                {
                    InitializeReflection();
                }
                return _reader(obj);
            }

            private void InitializeReflection()
            {
                if (isFieldReader)
                {
                    InitializeFieldReflection();
                }
                else if (isPropertyReader)
                {
                    InitializePropertyReflection();
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }

            /// <summary>
            /// Compiles obj =&gt; obj.field. The parameter is typed as the declaring type, which
            /// Create makes equal to TInstance.
            /// </summary>
            private void InitializeFieldReflection()
            {
                var objInput = Linq.Expression.Parameter(field.DeclaringType);
                var fieldValue = Linq.Expression.Field(objInput, field);
                _reader = Linq.Expression.Lambda<Func<TInstance, TValue>>(fieldValue, objInput).Compile();
            }

            /// <summary>
            /// Compiles a call to the getter. GetGetMethod returns only a public getter, so a
            /// property without one fails here.
            /// </summary>
            private void InitializePropertyReflection()
            {
                var objInput = Linq.Expression.Parameter(property.DeclaringType);
                var methodCall = Linq.Expression.Call(objInput, property.GetGetMethod());
                _reader = Linq.Expression.Lambda<Func<TInstance, TValue>>(methodCall, objInput).Compile();
            }
        }
        #endregion
    }

    [Serializable]
    public class SerializableMethodInfo : ReflectionSerializableCache<MethodInfo, SerializableMethodInfo>
    {
        /// <summary>
        /// Stores the declaring type and each parameter type by assembly-qualified name so the same
        /// overload can be found again; signatureString holds the readable form from
        /// CreateMethodSignatureString.
        /// </summary>
        public string declaringTypeFqtn = null;
        public string methodName = null;
        public string[] parameterTypesFqtn = null;
        public string signatureString = null;

        public MethodInfo methodInfo
        {
            get
            {
                if (_methodInfo == null)
                {
                    // Any name that does not resolve returns null without caching anything, so
                    // resolution is retried on each access.
                    if (string.IsNullOrEmpty(declaringTypeFqtn))
                    {
                        return null;
                    }
                    Type declaringType = ReflectionHelper.GetTypeFast(declaringTypeFqtn);
                    if (declaringType == null)
                    {
                        return null;
                    }
                    Type[] paramTypes = new Type[parameterTypesFqtn.Length];
                    for (int i = 0; i < parameterTypesFqtn.Length; i++)
                    {
                        paramTypes[i] = ReflectionHelper.GetTypeFast(parameterTypesFqtn[i]);
                        if (paramTypes[i] == null)
                        {
                            return null;
                        }
                    }
                    // GetMethod with exact parameter types selects one overload among the methods
                    // of that name.
                    _methodInfo = declaringType.GetMethod(methodName, paramTypes);
                }
                return _methodInfo;
            }
        }

        [NonSerialized]
        MethodInfo _methodInfo;

        /// <summary>
        /// Throws on null; otherwise records the method's names so methodInfo can rebuild it later.
        /// </summary>
        protected override void Init(MethodInfo method)
        {
            if (method == null)
            {
                throw new ArgumentNullException();
            }
            declaringTypeFqtn = method.DeclaringType.AssemblyQualifiedName;
            methodName = method.Name;
            var paramtypes = new List<string>();
            foreach (var param in method.GetParameters())
            {
                paramtypes.Add(param.ParameterType.AssemblyQualifiedName);
            }
            parameterTypesFqtn = paramtypes.ToArray();
            signatureString = CreateMethodSignatureString(method);
        }

        /// <summary>
        /// Uses short type names, so distinct types can give the same string: float Add(int a, int
        /// b) gives "Single Add(Int32 a, Int32 b)".
        /// </summary>
        public static string CreateMethodSignatureString(MethodInfo method)
        {
            var paramListStr = method.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name).ToArray();
            var paramListStrFull = string.Join(", ", paramListStr);
            return method.ReturnType.Name + " " + method.Name + "(" + paramListStrFull + ")";
        }

        /// <summary>
        /// Equal when the declaring type, name, every parameter type in order and the signature
        /// text all match ordinally.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            SerializableMethodInfo cachedMethod = obj as SerializableMethodInfo;
            if (cachedMethod == null)
                return false;
            if (this == cachedMethod)
                return true;
            return 
                string.Equals(declaringTypeFqtn, cachedMethod.declaringTypeFqtn, StringComparison.Ordinal)
                && string.Equals(methodName, cachedMethod.methodName, StringComparison.Ordinal) 
                && parameterTypesFqtn.SequenceEqual(cachedMethod.parameterTypesFqtn)
                && string.Equals(signatureString, cachedMethod.signatureString, StringComparison.Ordinal);
        }

        /// <summary>
        /// Counts as null when any part that methodInfo needs is missing, including any empty
        /// parameter type name.
        /// </summary>
        public bool IsNull()
        {
            return string.IsNullOrEmpty(declaringTypeFqtn) || string.IsNullOrEmpty(methodName) || parameterTypesFqtn == null || parameterTypesFqtn.Any(string.IsNullOrEmpty);
        }
    }

    //https://answers.unity.com/questions/1347591/serializing-a-type-reference.html
    [Serializable]
    public class SerializableType : ReflectionSerializableCache<Type, SerializableType>
    {
        /// <summary>
        /// Keeps the namespace, short name and assembly-qualified name of a type; only fqtn is used
        /// to resolve it and to test IsNull.
        /// </summary>
        [SerializeField]
        public string nameSpace = null;
        [SerializeField]
        public string typeName = null;
        [SerializeField]
        public string fqtn = null;

        Type _type;
        /// <summary>
        /// Resolved from fqtn on first access; a failed lookup stays null and is retried on the
        /// next access.
        /// </summary>
        public Type type
        {
            get
            {
                if (_type == null)
                {
                    _type = ReflectionHelper.GetTypeFast(fqtn);
                }
                return _type;
            }
        }

        public bool IsNull()
        {
            return string.IsNullOrEmpty(fqtn);
        }

        protected override void Init(Type type)
        {
            nameSpace = type.Namespace;
            typeName = type.Name;
            fqtn = type.AssemblyQualifiedName;
        }

        /// <summary>
        /// Shows only the short name, so types from different namespaces can look alike.
        /// </summary>
        public override string ToString()
        {
            return typeName;
        }
    }
}
