/*
 * Construction-bar entry for building a tunnel or bridge on one connectivity network tier,
 * optionally one-way. A non-null one-way config replaces the base entry's image, name and
 * description. The entry counts as active only while the wormhole build mode runs with the same
 * network, tier, wormhole type and one-way flag, and invoking it starts that mode with those
 * values.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class TunnelConstructionBarMenuEntryViewModel : ConnectivityNetworkConstructionBarMenuEntryViewModel
	{
		private WormholeType _wormholeType;

		private ConnectivityNetworkUiConfig.OneWayConfig _oneWay;

		public TunnelConstructionBarMenuEntryViewModel(ConnectivityNetworkUiConfig network, ConnectivityNetworkUiConfig.TierConfig tier, WormholeType wormholeType, ConnectivityNetworkUiConfig.OneWayConfig oneWay = null) : base(network, tier)
		{
			this._wormholeType = wormholeType;
			this._oneWay = oneWay;
		}

		public override Sprite image
		{
			get
			{
				return (this._oneWay == null) ? base.image : this._oneWay.image;
			}
		}

		public override Sprite lockedImage
		{
			get
			{
				// With a one-way config, its imageLocked is used when set, otherwise the one-way
				// image itself. desaturateLockedImage is true exactly in that fallback case, so
				// the plain image is greyed out instead.
				return (this._oneWay != null) ? ((this._oneWay.imageLocked == null) ? this.image : this._oneWay.imageLocked) : base.lockedImage;
			}
		}

		public override bool desaturateLockedImage
		{
			get
			{
				return (this._oneWay == null) ? base.desaturateLockedImage : (this._oneWay.imageLocked == null);
			}
		}

		public override string name
		{
			get
			{
				return (this._oneWay == null) ? base.name : this._oneWay.displayName;
			}
		}

		public override string description
		{
			get
			{
				return (this._oneWay == null) ? base.description : this._oneWay.description;
			}
		}

		public override bool isActive
		{
			get
			{
				return BuildModeConnectivityWormholes.instance.enabled && BuildModeConnectivityWormholes.instance.network == this.network.network && BuildModeConnectivityWormholes.instance.tier == this.tier.tier && BuildModeConnectivityWormholes.instance.wormholeType == this._wormholeType && BuildModeConnectivityWormholes.instance.oneWay == (this._oneWay != null);
			}
		}

		public override bool isLocked
		{
			get
			{
				// The entry is always locked without an active actor. Otherwise it is locked
				// unless the scenario lets everything be built or the actor's logistics tech has
				// unlocked tunnels and bridges.
				bool hasActor = Player.activeActor != null;
				return !hasActor || (!ManagerBehaviour<ScenarioManager>.instance.CanBuildAnythingRegardlessOfTechTree() && !Player.activeActor.techTreeLogistics.tunnelsAndBridgesUnlocked);
			}
		}

		protected override int GetCost()
		{
			TunnelBridgeModule component = this.network.network.realityLayer.GetComponent<TunnelBridgeModule>();
			bool missing = !component;
			int result;
			if (missing)
			{
				result = 0;
			}
			else
			{
				// Bridges use bridgeTileCost and every other type uses tunnelTileCost, scaled by
				// the actor's wormhole cost multiplier and rounded: 333 at 0.8 gives 266.4, so
				// 266. Without a TunnelBridgeModule on the network's reality layer, the cost is 0.
				result = Mathf.RoundToInt((float)((this._wormholeType != WormholeType.BRIDGE) ? component.tunnelTileCost : component.bridgeTileCost) * (float)Player.activeActor.techTreeLogistics.GetWormholeCostMultiplier());
			}
			return result;
		}

		protected override void StartBuildMode()
		{
			BuildModeConnectivityWormholes.instance.PrepareAndStartMode(this.network.network, this._wormholeType, this.tier.tier, this._oneWay != null);
		}
	}
}
