/*
 * Holds an optionally named list of construction bar menu entries and raises entryAdded after each
 * AddEntry. ConstructionBarMenuViewModel listens to that event to recompute its layout.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UI.DataBindings;
using UnityEngine;

namespace ProjectAutomata
{
    public class ConstructionBarMenuEntryGroup
    {
        public List<IConstructionBarMenuEntry> entries { get; } = new List<IConstructionBarMenuEntry>();

        [CanBeNull]
        public string name { get; set; }
        [CanBeNull]
        public event Action<ConstructionBarMenuEntryGroup, IConstructionBarMenuEntry> entryAdded;

        public ConstructionBarMenuEntryGroup(string name = null) { this.name = name; }

        public void AddEntry(IConstructionBarMenuEntry entry)
        {
            // Entries added directly to the public list skip the event and trigger no layout pass.
            entries.Add(entry);
            entryAdded?.Invoke(this, entry);
        }
    }
}
