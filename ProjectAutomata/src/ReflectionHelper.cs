/*
 * Reflection helpers. Numeric fields and properties are read as double and written back after
 * conversion to the member's own type. Type, method, field and property lookups are memoized in
 * static dictionaries that live for the whole process and are never cleared. Field and property
 * lookups resolve a type name through the type cache, then look up the member with DEEP_FLAGS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public static class ReflectionHelper
{
    /// <summary>
    /// Covers public and non-public, instance and static members; FlattenHierarchy adds public and
    /// protected statics from base types.
    /// </summary>
    private const BindingFlags DEEP_FLAGS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance
        | BindingFlags.Static | BindingFlags.FlattenHierarchy;

    private static Dictionary<Type, MethodInfo[]> methodInfosCache = new Dictionary<Type, MethodInfo[]>();
    private static Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
    /// <summary>
    /// The outer key is a type name and the inner key a member name; both field lookup overloads
    /// share this cache.
    /// </summary>
    private static Dictionary<string, Dictionary<string, FieldInfo>> fieldInfoCache =
        new Dictionary<string, Dictionary<string, FieldInfo>>();
    private static Dictionary<string, Dictionary<string, PropertyInfo>> propertyInfoCache =
            new Dictionary<string, Dictionary<string, PropertyInfo>>();

    #region Writing/Reading
    public static double ReadNumeric(FieldInfo fieldInfo, object obj)
    {
        return ReadNumeric(fieldInfo.GetValue(obj));
    }
    public static double ReadNumeric(PropertyInfo propertyInfo, object obj)
    {
        return ReadNumeric(propertyInfo.GetValue(obj, null));
    }
    public static void WriteNumeric(FieldInfo fieldInfo, double value, object obj)
    {
        fieldInfo.SetValue(obj, CastNumeric(fieldInfo.FieldType, value));
    }
    public static void WriteNumeric(PropertyInfo propertyInfo, double value, object obj)
    {
        propertyInfo.SetValue(obj, CastNumeric(propertyInfo.PropertyType, value), null);
    }

    /// <summary>
    /// Convert.To* rounds to the nearest integer with ties to even, so 2.5 becomes 2 and 3.5
    /// becomes 4. It throws OverflowException when the value does not fit, such as 300 for Byte.
    /// </summary>
    public static object CastNumeric(Type type, double value)
    {
        switch (Type.GetTypeCode(type))
        {
            case TypeCode.Byte:
                return Convert.ToByte(value);
            case TypeCode.SByte:
                return Convert.ToSByte(value);
            case TypeCode.UInt16:
                return Convert.ToUInt16(value);
            case TypeCode.UInt32:
                return Convert.ToUInt32(value);
            case TypeCode.UInt64:
                return Convert.ToUInt64(value);
            case TypeCode.Int16:
                return Convert.ToInt16(value);
            case TypeCode.Int32:
                return Convert.ToInt32(value);
            case TypeCode.Int64:
                return Convert.ToInt64(value);
            case TypeCode.Decimal:
                return Convert.ToDecimal(value);
            case TypeCode.Double:
                return value;
            case TypeCode.Single:
                return Convert.ToSingle(value);
            default:
                // Any other type needs a Parse(string) method, which is fed the double's text;
                // without one, GetMethod returns null and the call throws.
                return type.GetMethod("Parse", new Type[] { typeof(string) }).Invoke(value, new object[] { value.ToString() });
        }

    }

    public static double ReadNumeric(object obj)
    {
        if (obj == null)
        {
            return 0;
        }
        return Convert.ToDouble(obj);
    }
    #endregion
    #region Type tools
    public static bool IsNumericType(this Type t)
    {
        TypeCode typeCode = Type.GetTypeCode(t);
        // TypeCode order makes this span SByte through Decimal: every integer type, plus Single,
        // Double and Decimal, but not Boolean or Char. Enums report their underlying code and so
        // count too.
        return typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal;
    }
    #endregion
    #region Methods
    public static MethodInfo[] GetMethodInfos(Type t, bool useBaseType)
    {
        if (t == null)
        {
            return null;
        }
        MethodInfo[] methods = null;
        // With useBaseType, the base type is both looked up and used as the cache key.
        if (useBaseType && t.BaseType != null)
        {
            t = t.BaseType;
        }
        if (methodInfosCache.TryGetValue(t, out methods))
        {
            return methods;
        }
        // Without FlattenHierarchy, only statics declared on the type itself are returned;
        // inherited public instance methods are included. All callers share the cached array.
        methods = t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
        methodInfosCache.Add(t, methods);

        return methods;
    }

    public static MethodInfo[] GetStaticMethodsRecursively(Type t)
    {
        // Collects the public statics declared at each level up the base chain; the result is
        // rebuilt on every call.
        var methods = t.GetMethods(BindingFlags.Static | BindingFlags.Public);
        if (t.BaseType != null)
        {
            return methods.Concat(GetStaticMethodsRecursively(t.BaseType)).ToArray();
        }
        return methods.ToArray();
    }
    #endregion
    #region Attributes
    public static bool HasAttribute(this Type type, Type attributeType, bool inherit)
    {
        var attributes = type.GetCustomAttributes(attributeType, inherit);
        return attributes != null && attributes.Length != 0;
    }
    public static object GetAttribute(this Type type, Type attributeType, bool inherit = true)
    {
        var attributes = type.GetCustomAttributes(attributeType, inherit);
        return attributes == null || attributes.Length == 0 ? null : attributes[0];
    }

    public static bool HasAttribute(this FieldInfo field, Type attributeType, bool inherit)
    {
        var attributes = field.GetCustomAttributes(attributeType, inherit);
        return attributes != null && attributes.Length != 0;
    }

    public static bool HasAttribute(this MethodInfo methodInfo, Type attributeType, bool inherit)
    {
        var attributes = methodInfo.GetCustomAttributes(attributeType, inherit);
        return attributes != null && attributes.Length != 0;
    }
    #endregion
    #region Types

    public static Type GetTypeFast(string typeName)
    {
        Type type;
        if (!typeCache.TryGetValue(typeName, out type))
        {
            // Type.GetType finds unqualified names only in the calling assembly and mscorlib.
            // Failed lookups are not cached, so they are retried each time.
            type = Type.GetType(typeName);
            if (type != null)
            {
                typeCache.Add(typeName, type);
            }
        }
        return type;
    }
    #endregion

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    private static Dictionary<string, T> GetMembers<T>(string typeName, Dictionary<string, Dictionary<string, T>> cache)
    {
        Dictionary<string, T> members;
        // The first use of a type name stores an empty member dictionary for it.
        if (!cache.TryGetValue(typeName, out members))
        {
            members = new Dictionary<string, T>();
            cache.Add(typeName, members);
        }
        return members;
    }
    #region Members
    public static FieldInfo GetFieldInfoFast(Type type, string fieldName)
    {
        // Keyed by FullName, so this overload and the string overload share entries when the names
        // match.
        var fields = GetMembers(type.FullName, fieldInfoCache);
        FieldInfo fieldInfo;
        if (!fields.TryGetValue(fieldName, out fieldInfo))
        {
            fieldInfo = type.GetField(fieldName, DEEP_FLAGS);
            // A missing field is cached as null here, unlike the string overload, which retries.
            fields.Add(fieldName, fieldInfo);
        }
        return fieldInfo;
    }

    public static FieldInfo GetFieldInfoFast(string typeName, string fieldName)
    {
        var fields = GetMembers(typeName, fieldInfoCache);

        FieldInfo fieldInfo;
        if (!fields.TryGetValue(fieldName, out fieldInfo))
        {
            // An unknown type or member yields null through the null-conditional call.
            fieldInfo = GetTypeFast(typeName)?.GetField(fieldName, DEEP_FLAGS);
            if (fieldInfo != null)
            {
                fields.Add(fieldName, fieldInfo);
            }
        }
        return fieldInfo;
    }

    public static PropertyInfo GetPropertyInfoFast(string typeName, string propertyName)
    {
        var properties = GetMembers(typeName, propertyInfoCache);

        PropertyInfo propertyInfo;
        if (!properties.TryGetValue(propertyName, out propertyInfo))
        {
            propertyInfo = GetTypeFast(typeName)?.GetProperty(propertyName, DEEP_FLAGS);
            if (propertyInfo != null)
            {
                properties.Add(propertyName, propertyInfo);
            }
        }
        return propertyInfo;
    }
    #endregion
}
