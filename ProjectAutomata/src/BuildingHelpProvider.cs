/*
 * Returns the help entry for a building; when showAIControlInfo is set and the building belongs to
 * someone other than the active player, the shared AI-controlled entry replaces the configured
 * one.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class BuildingHelpProvider : MonoBehaviour, IHelpProvider {
        private LazyComponentRef<Building> _building;

        [GameDataObjectProperty(typeof(HelpInfo))]
        public HelpInfo help;

        public bool showAIControlInfo;

        public HelpInfo GetHelp() {
            if (this.showAIControlInfo) {
                var building = this._building.Get(this);
                if (building && building.GetOwner() != Player.activeActor)
                    return HelpManager.instance.aiControlledBuilding;
            }

            return this.help;
        }
    }
}
