/*
 * Depth-first topological sort: each item is appended only after all of its dependencies, so
 * dependencies come first. For example, with A depending on B and B on C, source [A] gives [C, B,
 * A]. An item that is visited again before it has been appended is on the current path, which
 * means a cycle. That throws only when throwOnCycle is set; otherwise the cycle is cut at that
 * point. Recursion depth grows with the length of dependency chains.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectAutomata {
    public static class TopologicalSort {
        public static IEnumerable<T> TSort<T>(this IEnumerable<T> source,
            Func<T, IEnumerable<T>> dependencies, bool throwOnCycle = false) {
            
            var sorted = new List<T>();
            var visited = new HashSet<T>();

            foreach (var item in source)
                Visit(item, visited, sorted, dependencies, throwOnCycle);

            return sorted;
        }

        private static void Visit<T>(T item, HashSet<T> visited, List<T> sorted, Func<T, IEnumerable<T>> dependencies, bool throwOnCycle) {
            if (!visited.Contains(item)) {
                visited.Add(item);

                foreach (var dep in dependencies(item))
                    Visit(dep, visited, sorted, dependencies, throwOnCycle);

                sorted.Add(item);
            } else {
                // sorted.Contains is a linear scan, run on each repeat visit when throwOnCycle is
                // set.
                if (throwOnCycle && !sorted.Contains(item))
                    throw new Exception("Cyclic dependency found");
            }
        }
    }
}
