/*
 * Exposes one entry group to the UI, together with its position among all groups (used for the
 * even/odd flags) and the column count the menu layout assigns to it.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public class ConstructionBarMenuEntryGroupViewModel
    {
        public ConstructionBarMenuEntryGroup group { get; set; }
        public string name => group.name;
        public List<IConstructionBarMenuEntry> entries => group.entries;
        public int index { get; set; }
        public bool evenIndex => (index % 2) == 0;
        public bool oddIndex => !evenIndex;
        /// <summary>
        /// The default of 3 applies until the menu layout sets it.
        /// </summary>
        public int layoutMaxColumnCount { get; set; } = 3;
    }
}
