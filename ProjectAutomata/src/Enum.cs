/*
 * Parses an enum name case-insensitively by comparing it with the ToString of each defined value;
 * null or unmatched input yields default and false.
 */
using System;

namespace ProjectAutomata {
    public static class Enum<T> {
        public static bool TryParse(string value, out T t) {
            if (value == null) {
                t = default;
                return false;
            }

            T[] values = (T[])Enum.GetValues(typeof(T));

            for (int i = 0; i < values.Length; i++) {
                // Only names are compared, so a numeric string does not match, and the first
                // matching value in GetValues order is returned.
                if (value.Equals(values[i].ToString(), StringComparison.InvariantCultureIgnoreCase)) {
                    t = values[i];
                    return true;
                }
            }

            t = default;

            return false;
        }
    }
}
