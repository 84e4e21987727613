/*
 * A menu entry for one tier of a connectivity network, built two-way. It is active while network
 * build mode runs this network and tier without one-way. It is locked unless the scenario ignores
 * the tech tree or the tier is unlocked. Its price is the tier's cost times the player's network
 * multiplier.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
    public class StandardNetworkConstructionBarMenuEntryViewModel : ConnectivityNetworkConstructionBarMenuEntryViewModel
    {
        /// <summary>
        /// The one-way subclass returns true.
        /// </summary>
        public virtual bool isOneWay => false;

        public StandardNetworkConstructionBarMenuEntryViewModel([NotNull] ConnectivityNetworkUiConfig network,
                                                                [NotNull] ConnectivityNetworkUiConfig.TierConfig tier)
        : base(network, tier) { }

        public override bool isActive => BuildModeConnectivityNetwork.instance.enabled && BuildModeConnectivityNetwork.instance.network == network.network
                                                                                       && BuildModeConnectivityNetwork.instance.tier == tier.tier
                                                                                       && !BuildModeConnectivityNetwork.instance.oneWay;

        /// <summary>
        /// By operator precedence this reads: no player, or tech tree enforced and tier not
        /// unlocked.
        /// </summary>
        public override bool isLocked => Player.activeActor == null ||
                                         !ManagerBehaviour<ScenarioManager>.instance.CanBuildAnythingRegardlessOfTechTree()
                                         && !Player.activeActor.techTreeLogistics.IsNetworkTierUnlocked(network.network, tier.tier);

        /// <summary>
        /// Example: a tier cost of 40 with a multiplier of 1.5 gives 60. Player.activeActor must be
        /// set when the cost is read.
        /// </summary>
        protected override int GetCost() { return Mathf.RoundToInt((float)(tier.cost * Player.activeActor.techTreeLogistics.GetNetworkCostMultiplier(network.network, tier.tier))); }

        protected override void StartBuildMode() { BuildModeConnectivityNetwork.instance.PrepareAndStartMode(network.network, name, tier.tier, false); }
    }
}
