/*
 * Checks that a content-creation model type has a counterpart for every public instance field of
 * the type it targets, adding each miss to a list the caller passes in. Three attributes steer the
 * check: a class-level skip that turns it off for a model, a class-level list of target field
 * names to ignore, and a field-level alias that lets one model field stand for other target names.
 * ValidateModel reads these by reflection, builds a name-to-field map of the model, then checks
 * each target field against that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ProjectAutomata.ContentCreationModels;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ProjectAutomata
{
    /// <summary>
    /// Lets one model field stand for one or more target fields with other names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CCMValidationFieldAlias : Attribute
    {
        /// <summary>
        /// Each entry is matched exactly and case-sensitively against target field names, because
        /// ValidateModel uses these strings as plain Dictionary keys.
        /// </summary>
        public string[] targetFields;

        public CCMValidationFieldAlias(string targetField)
        {
            this.targetFields = new []{ targetField };
        }

        public CCMValidationFieldAlias(string[] targetFields)
        {
            this.targetFields = targetFields;
        }
    }
    
    /// <summary>
    /// Lists target field names that the model may leave out without an error. For one to four
    /// names, C# picks the fixed-arity constructors over the params one, and each overload yields
    /// the same kind of array.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CCMValidationSupressMissingFields : Attribute
    {
        public string[] fields;

        public CCMValidationSupressMissingFields(params string[] fields)
        {
            this.fields = fields;
        }
        
        public CCMValidationSupressMissingFields(string field1)
        {
            this.fields = new []{ field1 };
        }
        
        public CCMValidationSupressMissingFields(string field1, string field2)
        {
            this.fields = new [] { field1, field2 };
        }
        
        public CCMValidationSupressMissingFields(string field1, string field2, string field3)
        {
            this.fields = new [] { field1, field2, field3 };
        }
        
        public CCMValidationSupressMissingFields(string field1, string field2, string field3, string field4)
        {
            this.fields = new [] { field1, field2, field3, field4 };
        }
    }

    /// <summary>
    /// When ReflectionHelper finds this attribute on a model type, ValidateModel returns at once
    /// and adds no errors.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CCMValidationSkip : Attribute
    {
    }
        
    public static class CCMValidation
    {
        /// <summary>
        /// Records the model and target pair that failed, and a readable message naming the missing
        /// field and its type.
        /// </summary>
        public struct ValidationError
        {
            public Type modelType;
            public Type targetType;
            public string message;

            public ValidationError(Type modelType, Type targetType, string message)
            {
                this.modelType = modelType;
                this.targetType = targetType;
                this.message = message;
            }
        }
        
        /// <summary>
        /// Adds an error for each public target field that has no same-named or aliased model field
        /// and is not suppressed. Extra model fields are not checked.
        /// </summary>
        public static void ValidateModel(Type modelType, Type targetType, List<ValidationError> errors)
        {
            var skip = ReflectionHelper.GetAttribute(modelType, typeof(CCMValidationSkip));
            if(skip != null)
            {
                return;
            }
            
            var supressAttributes = new List<CCMValidationSupressMissingFields>();
            var type = modelType;
            // Suppressions are gathered up the whole base chain, since GetCustomAttributes is
            // called with inherit false.
            while(type != typeof(object) && type != null)
            {
                supressAttributes.AddRange(type.GetCustomAttributes(typeof(CCMValidationSupressMissingFields), false).Cast<CCMValidationSupressMissingFields>());
                type = type.BaseType;
            }
            // The HashSet merges names listed by several attributes or base classes, and lookups
            // in it are exact.
            var supressedFields = new HashSet<string>(supressAttributes.SelectMany(f => f.fields).ToArray());
            
            Dictionary<string, FieldInfo> declaredFields = new Dictionary<string, FieldInfo>();
            // Inherited public instance fields are returned too, so a field declared on a base
            // model also counts for derived models.
            foreach(var f in modelType.GetFields(BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Instance))
            {
                var alias = f.GetCustomAttribute<CCMValidationFieldAlias>();
                // An aliased field is registered only under its alias names. For example, a model
                // field speed with alias velocity covers a target field velocity but not a target
                // field named speed.
                if(alias != null)
                {
                    foreach(var target in alias.targetFields)
                    {
                        // Add throws if two fields map to the same name, whether by alias or by
                        // their own name.
                        declaredFields.Add(target, f);
                    }
                }
                else
                {
                    declaredFields.Add(f.Name, f);
                }
            }
            
            foreach(var f in targetType.GetFields(BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Instance))
            {
                // For example, target fields a, b and c checked against model field a, with c
                // suppressed, produce one error, for b.
                if(!supressedFields.Contains(f.Name) && !declaredFields.ContainsKey(f.Name))
                {
                    errors.Add(new ValidationError(modelType, targetType, $"Model is missing field {f.Name.ToString()} of type {f.FieldType.ToString()}"));
                }
            }
        }
    }
}
