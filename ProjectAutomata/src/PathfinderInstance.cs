/*
 * Bundles a pathfinder, its graph, default arguments, an optional cost hook and an optional path
 * validator, so callers only pass endpoints. FindPath and FindPathCost fall back to the default
 * arguments when none are given, and log an error when those are missing too. FindPathCost forces
 * a synchronous search so the cost can be read straight from the returned path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class PathfinderInstance
    {
        public delegate bool ValidatePathFunc(List<int> path);

        public readonly IPathfinder pathfinder;
        public readonly IPathfinderGraph graph;
        public readonly PathfinderArguments standardArguments;
        public readonly ValidatePathFunc validatePath;
        /// <summary>
        /// Passed to every search as its extra cost function. In A*, returning int.MaxValue from it
        /// blocks a connection.
        /// </summary>
        public readonly PathfinderAdditionalCostFunc additionalCostFunc;

        public PathfinderInstance(IPathfinder pathfinder, IPathfinderGraph graph, PathfinderArguments standardArguments = null, ValidatePathFunc validatePath = null, PathfinderAdditionalCostFunc additionalCostFunc = null)
        {
            this.pathfinder = pathfinder;
            this.graph = graph;
            this.standardArguments = standardArguments;
            this.validatePath = validatePath;
            this.additionalCostFunc = additionalCostFunc;
        }

        public Path FindPath(int start, int target, PathfinderArguments arguments = null)
        {
            if (arguments == null)
            {
                if (standardArguments == null)
                    Debug.LogError("No standard arguments specified in pathfinder instance while also queried a path search without arguments");
                arguments = standardArguments;
            }

            return pathfinder.FindPath(start, target, graph, arguments, additionalCostFunc);
        }

        public int FindPathCost(int start, int target, PathfinderArguments arguments = null)
        {
            if (arguments == null)
            {
                if (standardArguments == null)
                    Debug.LogError("No standard arguments specified in pathfinder instance while also queried a path search without arguments");
                arguments = standardArguments;
            }

            // The cost is needed right away, so the search has to run synchronously
            if (arguments.multithreaded)
            {
                // The arguments are cloned rather than edited, so the shared defaults keep their
                // multithreaded flag.
                var synchronousArguments = arguments.Clone();
                synchronousArguments.options = synchronousArguments.options & ~PathfinderOptions.MULTITHREADED;
                arguments = synchronousArguments;
            }

            // With A*, a search that finds nothing yields int.MinValue here.
            return pathfinder.FindPath(start, target, graph, arguments, additionalCostFunc).cost;
        }

        /// <summary>
        /// Runs the validator on the path's tiles, and throws when no validator was supplied.
        /// </summary>
        public bool ValidatePath(Path path)
        {
            if (validatePath == null)
                throw new InvalidOperationException("No path validation function specified in pathfinder instance");

            return validatePath(path.tiles);
        }
    }
}
