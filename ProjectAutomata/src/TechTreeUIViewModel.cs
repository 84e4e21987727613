/*
 * Wraps one TechTree for display: its icon, order and name, whether the active player's demo mode
 * locks it, and a selected flag set by its category.
 */
using System;
using SVGImporter;

namespace ProjectAutomata {
    public class TechTreeUIViewModel {
        public TechTreeUIViewModel(TechTree techTree) {
            if (techTree == null) throw new ArgumentNullException(nameof(techTree));
            this.techTree = techTree;
        }

        public TechTree techTree { get; }

        public SVGAsset icon => techTree.icon;
        public int priority => techTree.uiOrder;
        public string techTreeName => techTree.techTreeName;
        public bool lockedByDemo => techTree && Player.activeActor.techTree.LockedByDemoMode(techTree);

        public bool selected { get; set; }
    }
}
