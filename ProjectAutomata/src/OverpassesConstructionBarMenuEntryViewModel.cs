/*
 * A menu entry for building bridges and tunnels on one network tier, with an optional one-way
 * variant. When one-way settings are given, they replace the name, description and images, and the
 * one-way flag is passed to the overpass build mode. The cost comes from the network's
 * TunnelBridgeModule, scaled by the player's multiplier.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace ProjectAutomata
{
    public class OverpassesConstructionBarMenuEntryViewModel : ConnectivityNetworkConstructionBarMenuEntryViewModel
    {
        /// <summary>
        /// Null means this is the two-way entry.
        /// </summary>
        private readonly ConnectivityNetworkUiConfig.OneWayConfig _oneWay;

        public OverpassesConstructionBarMenuEntryViewModel(ConnectivityNetworkUiConfig network, ConnectivityNetworkUiConfig.TierConfig tier, [CanBeNull] ConnectivityNetworkUiConfig.OneWayConfig oneWay = null)
        : base(network, tier)
        {
            _oneWay = oneWay;
        }

        public override Sprite image => _oneWay != null ? _oneWay.image : base.image;
        public override Sprite lockedImage => _oneWay != null ? (_oneWay.imageLocked != null ? _oneWay.imageLocked : image) : base.lockedImage;
        public override bool desaturateLockedImage => _oneWay != null ? !_oneWay.imageLocked : base.desaturateLockedImage;

        public override string name => _oneWay != null ? _oneWay.displayName : base.name;
        public override string description => _oneWay != null ? _oneWay.description : base.description;

        /// <summary>
        /// Active only when overpass mode matches this entry's network, tier and one-way choice, so
        /// the two-way and one-way entries for the same tier are never both active.
        /// </summary>
        public override bool isActive => BuildModeOverPasses.instance.enabled
                                         && BuildModeOverPasses.instance.network == network.network
                                         && BuildModeOverPasses.instance.tier == tier.tier
                                         && BuildModeOverPasses.instance.oneWay == (_oneWay != null);

        /// <summary>
        /// Unlocking depends on the logistics tunnels-and-bridges flag alone, not on the tier.
        /// </summary>
        public override bool isLocked => Player.activeActor == null
                                         || (!ManagerBehaviour<ScenarioManager>.instance.CanBuildAnythingRegardlessOfTechTree()
                                             && !Player.activeActor.techTreeLogistics.tunnelsAndBridgesUnlocked);

        /// <summary>
        /// Example: a bridge tile cost of 100 with a multiplier of 1.25 gives 125, rounded to the
        /// nearest integer; a network without the module costs 0.
        /// </summary>
        protected override int GetCost()
        {
            var bridgesModule = network.network.realityLayer.GetComponent<TunnelBridgeModule>();
            if (!bridgesModule) return 0;
            double wormholeCostMultiplier = Player.activeActor.techTreeLogistics.GetWormholeCostMultiplier();
            return Mathf.RoundToInt((float)(bridgesModule.bridgeTileCost * wormholeCostMultiplier));
        }

        protected override void StartBuildMode() { BuildModeOverPasses.instance.PrepareAndStartMode(network.network, name, tier.tier, _oneWay != null); }
    }
}
