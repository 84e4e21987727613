/*
 * Reflection-based base localizer that walks an object's fields. It localizes strings and string
 * arrays or Lists, and recurses into fields whose type carries LocalizedTypeAttribute.
 * InvokeOnLocalizableFields builds a dotted key per field from the prefix the subclass supplies,
 * then passes the object, field and key to a callback. Localize replaces each value with its I18n
 * translation, and Export emits the cleaned current text under the same key. The priority of
 * short.MinValue makes derived localizers the last ones a LocalizationTable tries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace ProjectAutomata
{
    [Localizer(short.MinValue)]
    public abstract class GenericLocalizer : Localizer
    {
        protected abstract string GetKeyPrefix(object target);

        public override void Localize(object target, string key)
        {
            // For a string list the callback receives the list field itself, and each element is
            // looked up under the key plus ".elementN", with N counting from 0.
            InvokeOnLocalizableFields(target, GetKeyPrefix(target), (o, f, k) =>
            {
                if (f.FieldType == typeof(string))
                {
                    f.SetValue(o, I18n.Get(k, (string)f.GetValue(o)));
                }
                else
                {
                    var list = (IList)f.GetValue(o);
                    for (int i = 0; i < list.Count; ++i)
                    {
                        var listKey = string.Format("{0}.element{1}", k, i);
                        list[i] = I18n.Get(listKey, (string)list[i]);
                    }
                }
            });
        }

        public override void InitializeTable(object target, ICollection<LocalizationTableEntry> table)
        {
            table.Add(new LocalizationTableEntry(target.GetType().Name, (UnityEngine.Object)target));
        }

        public override void Export(object target, string tableKey, ICollection<LanguageData.LanguageKey> exported)
        {
            InvokeOnLocalizableFields(target, GetKeyPrefix(target), (o, f, k) =>
            {
                if (f.FieldType == typeof(string))
                {
                    string text = LocalizationUtility.CleanUpText((string)f.GetValue(o));
                    exported.Add(new LanguageData.LanguageKey(k, text));
                }
                else // list
                {
                    var list = (IList)f.GetValue(o);
                    for (int i = 0; i < list.Count; ++i)
                    {
                        var listKey = string.Format("{0}.element{1}", k, i);
                        string text = LocalizationUtility.CleanUpText((string)list[i]);
                        exported.Add(new LanguageData.LanguageKey(listKey, text));
                    }
                }
            });
        }

        void InvokeOnLocalizableFields(object target, string keyPrefix, Action<object, FieldInfo, string> action)
        {
            // Null values, such as an unset nested field, end the recursion without effect.
            if (target == null) { return; }

            var type = target.GetType();
            // Static and non-public fields are included along with public instance fields.
            var fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
            foreach (var field in fields)
            {
                if (!IsLocalizedField(field)) { continue; }

                var fieldType = field.FieldType;
                if (fieldType == typeof(string))
                {
                    string fieldKey = LocalizationUtility.CleanUpKey(keyPrefix + "." + field.Name);
                    action(target, field, fieldKey);
                }
                else if (typeof(IList).IsAssignableFrom(fieldType))
                {
                    var list = (IList)field.GetValue(target);
                    // If the list holds at least one string, the callback localizes it element by
                    // element. Otherwise each item is walked as a nested object; the third item of
                    // field Steps under prefix "Quest.Main" becomes "quest.main.steps.element2".
                    // An empty list yields no keys.
                    if(list.OfType<string>().Any())
                    {
                        action(target, field, keyPrefix + "." + field.Name);
                    }
                    else
                    {
                        int i = 0;
                        foreach(var item in list)
                        {
                            string key = LocalizationUtility.CleanUpKey(string.Format("{0}.{1}.element{2}", keyPrefix, field.Name, i++));
                            InvokeOnLocalizableFields(item, key, action);
                        }
                    }
                }
                else
                {
                    // Any other accepted field has a LocalizedTypeAttribute type and is walked
                    // recursively under prefix.fieldname.
                    string key = LocalizationUtility.CleanUpKey(keyPrefix + "." + field.Name);
                    InvokeOnLocalizableFields(field.GetValue(target), key, action);
                }
            }
        }

        protected bool IsLocalizedField(FieldInfo field)
        {
            return !field.GetCustomAttributes(typeof(NonLocalizedFieldAttribute)).Any()
                && IsLocalizedType(field.FieldType);
        }

        /// <summary>
        /// Accepts string, attributed types, and arrays or List&lt;T&gt; whose element is string or
        /// an attributed type. Fields of any other type are skipped by IsLocalizedField.
        /// </summary>
        protected bool IsLocalizedType(Type type)
        {
            if (type == typeof(string)) { return true; }
            if (HasLocalizedTypeAttribute(type)) { return true; }

            if (type.IsArray)
            {
                var elementType = type.GetElementType();
                return elementType == typeof(string) || HasLocalizedTypeAttribute(elementType);
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var argType = type.GetGenericArguments()[0];
                return argType == typeof(string) || HasLocalizedTypeAttribute(argType);
            }

            return false;
        }

        protected bool HasLocalizedTypeAttribute(Type type)
        {
            // Because inherit is true, a subclass of an attributed type also counts.
            return type.GetCustomAttributes(typeof(LocalizedTypeAttribute), true).Any();
        }
    }
}
