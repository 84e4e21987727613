/*
 * Immutable value pairing a collection of loaded Unity objects with a folder path. Only the
 * reference is read-only, so the collection's contents can still change.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public readonly struct ContentCreationContext
    {
        public readonly ICollection<Object> loadedObjects;
        public readonly string folderPath;

        public ContentCreationContext(ICollection<Object> loadedObjects, string folderPath)
        {
            this.loadedObjects = loadedObjects;
            this.folderPath = folderPath;
        }
    }
}
