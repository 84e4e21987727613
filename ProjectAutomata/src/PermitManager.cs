/*
 * Tracks which actor holds which permit type in each region, in a per-region dictionary that
 * GetSafe fills on first use. Permits are granted for free, put up for auction, transferred or
 * revoked, and each grant, transfer or revoke raises onRegionPermitChangeEvent for that region.
 * Query helpers map tiles to regions and check ownership or action rights. Saving flattens the
 * dictionary into SavegamePermit records and loading rebuilds it. With permit management off, a
 * new world gives the active player the full permit for every region; with it on, an actor's
 * deregistration revokes all of its permits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameManagerObject]
	public class PermitManager : ManagerBehaviour<PermitManager>, IWorldReadyListener
	{
		/// <summary>
		/// Applied in GetPermitCost to regions with no settlement; 0.75 makes such a region a
		/// quarter cheaper.
		/// </summary>
		[SerializeField]
		private float _emptyRegionCostModifier = 0.75f;

        // The AI's placement search reads (and through GetSafe fills) these on a pool thread while the main thread
        // grants and revokes permits, so each use takes their lock.
        private readonly Dictionary<Region, Dictionary<PermitType, Permit>> _permits = new Dictionary<Region, Dictionary<PermitType, Permit>>();

        [GameDataObjectProperty(typeof(PermitType))]
		public PermitType fullPermit;

		[GameDataObjectProperty(typeof(AuctionDefinition))]
		public AuctionDefinition permitAuction;

		/// <summary>
		/// Copied into a region's permitAuctionCooldown when an auction starts; CanAuctionPermit
		/// refuses while that counter is above zero.
		/// </summary>
		public int permitAuctionCooldown = 360;

		[SavegameSerialized]
		private bool _permitManagementEnabled = false;

		/// <summary>
		/// A region is added when an auction for it starts and removed when a permit there is
		/// granted or ResetAuctionedRegion is called.
		/// </summary>
		[SavegameSerialized]
		private List<Region> _auctionedRegions = new List<Region>();

		public bool permitManagementEnabled
		{
			get => _permitManagementEnabled;
			set => _permitManagementEnabled = value;
		}

        /// <summary>
        /// Filled by OnSavegameSerialize; AfterSavegameLoad reads it and then sets it to null.
        /// </summary>
        [SavegameSerialized]
		private List<SavegamePermit> _savegamePermits;

        [Serializable]
        private class SavegamePermit
        {
	        public int actor;
	        public Guid regionId;
	        public SavegamePrefabIdentifier permitType;
	        public int amountPaid;

	        public SavegamePermit(Permit permit)
	        {
		        regionId = permit.region.id;
		        permitType = SavegamePrefabIdentifier.Create(permit.type);
		        amountPaid = permit.amountPaid;
		        // A permit with no owner is saved as actor 0, and AfterSavegameLoad only looks up
		        // ids above 0, so it comes back with a null owner.
		        actor = permit.owner?.id ?? 0;
	        }
        }

        public event Action<Region> onRegionPermitChangeEvent;

		/// <summary>
		/// Grants the full permit at no cost for every region, replacing whoever held it before.
		/// </summary>
		public void GrantAllPermitsToPlayer()
		{
			foreach (var region in ManagerBehaviour<RegionManager>.instance.regions)
			{
				GrantOrUpgradePermit(Player.activeActor, region, fullPermit, amountPaid: 0);
			}
		}

		public void GrantPermitToActor(Region region, PermitType permitType, IActor actor)
		{
			// The != here uses Unity's overloaded comparison, so a destroyed asset also falls back
			// to fullPermit, while the ?? used in other methods only catches a true null.
			permitType = permitType != null ? permitType : fullPermit;

			GrantOrUpgradePermit(actor, region, permitType, amountPaid: 0);

			var aiPlayer = actor as AiPlayer;
			if (aiPlayer != null)
			{
				aiPlayer.AddRegion(region);
			}
		}

		/// <summary>
		/// Checks in order that the permit has no owner, that no auction for it is running, that
		/// the actor can pay the cost from GetPermitCost without going negative, and that the
		/// region's cooldown has run out.
		/// </summary>
		public bool CanAuctionPermit(IActor actor, Region region, PermitType permitType = null)
		{
			if (permitType == null)
			{
				permitType = fullPermit;
			}

			if (GetPermitOwner(region, permitType) != null)
			{
				return false;
			}

			if (ManagerBehaviour<AuctionsManager>.instance.HasPermitAuction(region, permitType))
			{
				return false;
			}

			var permitCost = ManagerBehaviour<PermitManager>.instance.GetPermitCost(region, permitType);
			if (!actor.money.CanPayWithoutGoingNegative(permitCost))
			{
				return false;
			}

			if (region.permitAuctionCooldown > 0)
			{
				return false;
			}

			return true;
		}

		public bool AuctionPermit(IActor actor, Region region, PermitType permitType = null)
		{
			if (permitType == null)
			{
				permitType = fullPermit;
			}

			if (!CanAuctionPermit(actor, region, permitType))
			{
				return false;
			}

			// The shared generator is reset first so the reward covers only this region.
			var generator = permitAuction.GetRewardGenerator<AssetRewardGenerator>();
			generator.ResetGenerator();
			generator.AddRegion(region);
			_auctionedRegions.Add(region);

			var auction = permitAuction.GenerateAuction(State.instance, generator.GenerateReward());
			if (region.settlement)
			{
				auction.SetDescription(region.settlement.settlementName);
			}
			// The requesting actor opens the auction with the starting bid.
			auction.MakeBid(new Bid(actor, auction.startBid));
			ManagerBehaviour<AuctionsManager>.instance.EnqueueAuction(auction);
			region.permitAuctionCooldown = permitAuctionCooldown;

			return true;
		}

		public void ResetAuctionedRegion(Region permitRegion)
		{
			_auctionedRegions.Remove(permitRegion);
		}

		public bool IsPermitTaken(Region region, PermitType permitType = null)
		{
			permitType = permitType ?? fullPermit;

			Permit permit;
			return TryGetPermit(region, permitType, out permit) && permit.owner != null;
		}

		public bool OwnsPermitForRegion(IActor actor, Region region, PermitType permitType = null)
		{
			permitType = permitType ?? fullPermit;

			Permit permit;
			return TryGetPermit(region, permitType, out permit) && permit.owner == actor;
		}

		/// <summary>
		/// A tile that lies outside every region gives a null region, which TryGetPermit treats as
		/// not owned.
		/// </summary>
		public bool OwnsPermitForTile(IActor actor, int tile, PermitType permitType)
		{
			var region = ManagerBehaviour<RegionManager>.instance.GetRegionByTile(tile);
			return OwnsPermitForRegion(actor, region, permitType);
		}

		/// <summary>
		/// Stops at the first tile that isn't owned; an empty tile list returns true.
		/// </summary>
		public bool OwnsPermitForAllTiles(IActor actor, IEnumerable<int> tiles, PermitType permitType)
		{
			foreach (var tile in tiles)
			{
				if (!OwnsPermitForTile(actor, tile, permitType))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// A permit that is found may still have a null owner; GetSafe gives an empty dictionary
		/// for a region it hasn't seen, so a missing region key never throws.
		/// </summary>
		public bool TryGetPermit(Region region, PermitType permitType, out Permit permit)
		{
			permit = null;

			// Regions may be null when attempting to build networks outside the boundaries of root-level regions.
			if (!region)
			{
				return false;
			}

			lock (_permits)
			{
				var regionPermits = _permits.GetSafe(region);
				if (!regionPermits.TryGetValue(permitType, out permit))
				{
					return false;
				}
			}

			return true;
		}

		public IActor GetPermitOwner(Region region, PermitType permitType = null)
		{
			permitType = permitType ?? fullPermit;

			Permit permit;
			if (TryGetPermit(region, permitType, out permit))
			{
				return permit.owner;
			}

			return null;
		}

        /// <summary>
        /// Uses the top-level parent's costPerTile and this type's own costModifier. Example: 40
        /// tiles at 10 per tile with a modifier of 1.5 gives 600, and 450 if the region has no
        /// settlement; the result is rounded to an int.
        /// </summary>
        public int GetPermitCost(Region region, PermitType permitType = null)
		{
	        if (permitType == null)
	        {
		        permitType = fullPermit;
	        }

	        lock (_permits)
	        {
	            var regionPermits = _permits.GetSafe(region);
	        }

	        var tilesCount = region.tiles.count;
	        float total = tilesCount * permitType.topLevelParent.costPerTile;
	        total *= permitType.costModifier;

	        if (!region.settlement)
	        {
		        total *= _emptyRegionCostModifier;
	        }

	        return Mathf.RoundToInt(total);
        }

        /// <summary>
        /// Scans every region and returns on the first permit of this type that the actor owns.
        /// </summary>
        public bool HasAnyPermits(IActor actor, PermitType permitType)
		{
			lock (_permits)
			foreach (var kv in _permits)
			{
				Permit permit;
				if (kv.Value.TryGetValue(permitType, out permit) && permit.owner == actor)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True outside any region, or where the actor owns any permit in the region whose type
		/// allows terraforming.
		/// </summary>
		public bool CanTerraformAt(IActor actor, int tile)
		{
			return CanPerformActionAt(actor, tile, permit => permit.canTerraform);
		}

		/// <summary>
		/// Only changes the owner of an existing entry, which may have had a null owner; amountPaid
		/// is kept.
		/// </summary>
		public void TransferPermit(Region region, IActor actor, PermitType permitType = null)
		{
			if (permitType == null)
			{
				permitType = fullPermit;
			}

			Permit permit;
			if (!TryGetPermit(region, permitType, out permit))
			{
				Debug.LogError("Attempted to transfer permit for region with no owner!");
				return;
			}

			permit.owner = actor;

			onRegionPermitChangeEvent?.Invoke(region);
		}

		public void OnSavegameSerialize()
		{
            lock (_permits)
            _savegamePermits = _permits.Values.SelectMany(v => v.Values).Select(x => new SavegamePermit(x)).ToList();
		}

        /// <summary>
        /// Dictionary.Add throws if the save holds two records for the same region and permit type.
        /// </summary>
        public void AfterSavegameLoad()
		{
			lock (_permits)
			foreach (var savegamePermit in _savegamePermits)
			{
				var region = ManagerBehaviour<RegionManager>.instance.GetRegionById(savegamePermit.regionId);
				var permitType = (PermitType)savegamePermit.permitType.GetPrefab();
				var owner = savegamePermit.actor > 0 ? ManagerBehaviour<ActorManager>.instance.GetActor(savegamePermit.actor) : null;

				var regionPermits = _permits.GetSafe(region);
				regionPermits.Add(permitType, new Permit(region, permitType)
				{
					owner = owner,
					amountPaid = savegamePermit.amountPaid,
				});
			}

			_savegamePermits = null;
		}

		/// <summary>
		/// Each region's values are copied because RevokePermit removes from that dictionary inside
		/// the loop; C# locks are re-entrant, so RevokePermit's own lock doesn't block this thread.
		/// </summary>
		public void RevokeAllPermits(IActor actor)
		{
			lock (_permits)
			foreach (var kv in _permits)
			{
				var region = kv.Key;
				foreach (var permit in new List<Permit>(kv.Value.Values))
				{
					if (permit.owner == actor)
					{
						RevokePermit(region, permit.type);
					}
				}
			}
		}

		/// <summary>
		/// Uses the indexer rather than GetSafe, so the region must already have an entry or a
		/// KeyNotFoundException is thrown.
		/// </summary>
		public void RevokePermit(Region region, PermitType permitType)
		{
			lock (_permits)
			_permits[region].Remove(permitType);

			onRegionPermitChangeEvent?.Invoke(region);
		}

		/// <summary>
		/// Reuses an existing Permit object of that type, so anyone holding a reference to it sees
		/// the new owner, and amountPaid is overwritten.
		/// </summary>
		private void GrantOrUpgradePermit(IActor actor, Region region, PermitType permitType, int amountPaid)
		{
			ResetAuctionedRegion(region);

			lock (_permits)
			{
				Permit permit;
				var regionPermits = _permits.GetSafe(region);
				if (!regionPermits.TryGetValue(permitType, out permit))
				{
					permit = new Permit(region, permitType);
					regionPermits.Add(permitType, permit);
				}

				permit.owner = actor;
				permit.amountPaid = amountPaid;
			}

			onRegionPermitChangeEvent?.Invoke(region);
		}

		/// <summary>
		/// The validator is only tried on permits the actor owns in the tile's region.
		/// </summary>
		private bool CanPerformActionAt(IActor actor, int tile, Func<Permit, bool> validator)
		{
			var region = ManagerBehaviour<RegionManager>.instance.GetRegionByTile(tile);

			// Region may be null when operating outside region boundaries.
			if (!region)
			{
				return true;
			}

			lock (_permits)
			{
				var regionPermits = _permits.GetSafe(region);
				foreach (var kvp in regionPermits)
				{
					if (kvp.Value.owner == actor && validator(kvp.Value))
					{
						return true;
					}
				}
			}

			return false;
		}

		private void OnActorDeresgistered(IActor actor)
		{
			RevokeAllPermits(actor);
		}

		protected override void OnDestroy()
		{
			// Only subscribed if _permitManagementEnabled is true.
			if (ActorManager.instance != null)
			{
				ActorManager.instance.actorDeregistered -= OnActorDeresgistered;
			}

			base.OnDestroy();
		}

		/// <summary>
		/// A loaded world skips the free grant because its permits come back from the save; the
		/// subscription is removed in OnDestroy.
		/// </summary>
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			if (!permitManagementEnabled)
			{
				if (!isLoadedFromSavegame)
				{
					GrantAllPermitsToPlayer();
				}
			}
			else
			{
				ActorManager.instance.actorDeregistered += OnActorDeresgistered;
			}
		}
	}
}
