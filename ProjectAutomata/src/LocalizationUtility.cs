/*
 * Helpers that build lowercase, space-free keys and normalize text for export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ProjectAutomata
{
    public static class LocalizationUtility
    {
        /// <summary>
        /// Recurses to the root first, so "Play Button" under "Main Menu" under "Canvas" gives
        /// "canvas.mainmenu.playbutton".
        /// </summary>
        public static string GetKeyFromHierarchy(GameObject target)
        {
            string key = string.Empty;

            var parent = target.transform.parent;
            if (parent)
            {
                key += GetKeyFromHierarchy(parent.gameObject) + ".";
            }

            key += target.name.Replace(" ", string.Empty).ToLower();

            return key;
        }

        public static string CleanUpKey(string key)
        {
            return key == null ? null : key.Replace(" ", string.Empty).ToLower();
        }

        public static string CleanUpText(string text)
        {
            // Null becomes empty. Newlines become a literal backslash followed by n, and carriage
            // returns are dropped, so a, CR, LF, b becomes the four characters a \ n b.
            if (string.IsNullOrEmpty(text)) { return string.Empty; }

            return text.
                Replace("\n", "\\n").
                Replace("\r", string.Empty);
        }

        public static string MakeKeyUnique(string key, HashSet<string> uniqueKeySet)
        {
            // Bumps a trailing number until the key is free. With "btn" and "btn1" taken, "btn"
            // becomes "btn1" and then "btn2", and "item9" becomes "item10".
            while (uniqueKeySet.Contains(key))
            {
                var match = Regex.Match(key, "(\\d+)$");

                if (!match.Success)
                {
                    key += "1";
                    continue;
                }

                string numberText = match.Groups[1].Value;
                int number = int.Parse(numberText) + 1;
                key = key.Substring(0, key.LastIndexOf(numberText)) + number;
            }

            return key;
        }
    }
}
