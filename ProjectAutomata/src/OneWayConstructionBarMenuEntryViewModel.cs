/*
 * A menu entry for the one-way variant of a connectivity network. It uses the network's last tier,
 * takes its name, text and images from the network's one-way settings, and starts network build
 * mode with the one-way flag set.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
    public class OneWayConstructionBarMenuEntryViewModel : StandardNetworkConstructionBarMenuEntryViewModel
    {
        public OneWayConstructionBarMenuEntryViewModel(ConnectivityNetworkUiConfig network) : base(network, network.tiers.Last()) { }

        /// <summary>
        /// Active whenever network build mode runs one-way, whatever network or tier is selected.
        /// </summary>
        public override bool isActive => BuildModeConnectivityNetwork.instance.enabled && BuildModeConnectivityNetwork.instance.oneWay;

        public override bool isLocked
        {
            get
            {
                TechTreeUnlock unlock = network.oneWay.unlock;
                // Locked when there is no active player. Otherwise it is locked only when the
                // scenario enforces the tech tree and a one-way unlock exists that the player
                // lacks.
                return Player.activeActor == null
                    || !ManagerBehaviour<ScenarioManager>.instance.CanBuildAnythingRegardlessOfTechTree()
                    && unlock != null && !Player.activeActor.techTree.IsUnlocked(unlock);
            }
        }

        public override bool isOneWay => true;

        protected override void StartBuildMode() { BuildModeConnectivityNetwork.instance.PrepareAndStartMode(network.network, name, tier.tier, true); }

        public override string name => network.oneWay.displayName;
        public override string description => network.oneWay.description;
        public override Sprite image => network.oneWay.image;
        /// <summary>
        /// A dedicated locked image is shown as is; without one, the normal image is shown
        /// desaturated.
        /// </summary>
        public override Sprite lockedImage => network.oneWay.imageLocked ? network.oneWay.imageLocked : image;
        public override bool desaturateLockedImage => !network.oneWay.imageLocked;
    }
}
