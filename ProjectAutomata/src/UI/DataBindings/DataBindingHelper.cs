using System;
using System.Collections.Generic;
using System.Linq;
using UI.DataBindings;
using UnityEngine;

namespace UI.DataBindings
{
    public static class DataBindingHelper
    {
        /// <summary>
        /// All caches refresh first, so leaves then read this frame's values.
        /// </summary>
        public static void UpdateAllBindings(GameObject go)
        {
            var bindings = go.GetComponentsInChildren<DataBinding>();
            var leafs = go.GetComponentsInChildren<DataBindingLeaf>();
            foreach (var dbinding in bindings)
            {
                dbinding.ForceCacheRefresh();
            }

            foreach (var leaf in leafs)
            {
                leaf.ForceUpdate();
            }
        }

        /// <summary>
        /// Candidate sources: this object, its parents (inactive ones too) and every global
        /// binding. Union removes duplicates; unnamed ones and the excluded one are dropped.
        /// </summary>
        public static IEnumerable<DataBinding> GetParents(Transform t, DataBinding exclude = null)
        {
            return t.GetComponents<DataBinding>()
                .Union(t.GetComponentsInParent<DataBinding>(true))
                .Union(GameObject.FindObjectsOfType<GlobalDataBinding>())
                .Where(c => c != exclude && !string.IsNullOrEmpty(c.dataBindingName));
        }

        /// <summary>
        /// Takes a formattable string and replaces named parameters with parameters from the provided dictionay. Keys should be lowercase and case insensitive.
        /// </summary>
        public static string ParameterizedFormat(this string str, Dictionary<string, string> parameters)
        {
            return ParameterizedFormat(str, new[] {parameters});
        }

        /// <summary>
        /// Takes a formattable string and replaces named parameters with parameters from the provided dictionaries. Keys should be lowercase and case insensitive.
        /// </summary>
        public static string ParameterizedFormat(this string str, Dictionary<string, string>[] parameters)
        {
            var placeholderNames = new List<string>(24);
            int idx = 0;
            // A '{' without a later '}' makes endIdx -1 and Substring throws.
            for (int cursor = str.IndexOf('{'); cursor > -1; cursor = str.IndexOf('{', cursor + 1))
            {
                var endIdx = str.IndexOf('}', cursor);
                placeholderNames.Add(str.Substring(cursor + 1, endIdx - cursor - 1));
                idx++;
            }

            var parameterValues = new object[placeholderNames.Count];
            idx = 0;
            while (idx < placeholderNames.Count)
            {
                string value = null;
                // A name found in no dictionary is written out as its original placeholder text.
                parameterValues[idx] = "{" + placeholderNames[idx] + "}";
                str = str.Replace("{" + placeholderNames[idx] + "}", "{" + idx + "}");
                // Dictionaries are searched in order; the first containing the lowercased key
                // wins.
                foreach (var pset in parameters)
                {
                    var key = placeholderNames[idx].ToLower();
                    if (pset.TryGetValue(key, out value))
                    {
                        parameterValues[idx] = value;
                        break;
                    }
                }

                idx++;
            }

            return string.Format(str, parameterValues);
        }
    }
}
