/*
 * Drives an AI player's territorial expansion once per in-game day. After a randomized cooldown
 * and a chance roll, it either offers to buy one of the human player's regions or puts an unowned
 * region up for auction. Regions are scored by EvaluateRegion: a region scores highest if it
 * offers a raw resource the AI lacks or cannot yet produce, and otherwise scores only when all the
 * AI's owned zones report needing more space. Zone state comes from the RegionZone objects in
 * player.zones, whose cannot-build cache and space flag feed CanBuildInRegions and NeedsMoreSpace.
 * IsInterestedIntoRegion uses the same scoring, gated by a minimum count of permit-free regions.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace ProjectAutomata
{
    /// <summary>
    /// AI component on a player actor. Only _cooldownTimer is marked for savegame serialization;
    /// the other fields are configuration, or are filled in OnActorAwake.
    /// </summary>
    [SavegameEntityComponent()]
    public class ExpansionAgent : AiPlayerComponent, IExpansionAgent
    {
        /// <summary>
        /// Probability that the agent acts once the cooldown has run out. The day proceeds only
        /// when NextDouble is at most this value, so 0.5 passes about half the time.
        /// </summary>
        [Range( 0.0f, 1.0f )]
        public float expansionChance = 0.5f;
        /// <summary>
        /// Used by TooManyRegionsTaken. With the default of 2, interest is reported only while at
        /// least two regions have no permit taken.
        /// </summary>
        public int minFreeRegions = 2;
        /// <summary>
        /// Chance of trying a purchase offer to the human player before falling back to an auction.
        /// The offer path needs the roll to be below this value.
        /// </summary>
        public float purchasePermitChance = 0.5f;

        [GameDataObjectProperty(typeof(ProductCategory))]
        public ProductCategory rawResourceCategory = null;

        [GameDataObjectProperty(typeof(PermitType))] 
        public PermitType fullPermitType = null;
        
        /// <summary>
        /// Days before the first decision, rolled in OnActorAwake. The cooldown field is rolled
        /// again after each day on which the agent gets past the chance roll.
        /// </summary>
        public RangedInt initialCooldown;
        public RangedInt cooldown;

        private List<ProductDefinition> _rawResources = new List<ProductDefinition>();

        /// <summary>
        /// Days left until the next decision. int.MinValue marks the timer as unset so that
        /// OnActorAwake rolls initialCooldown.
        /// </summary>
        [SavegameSerialized()]
        private int _cooldownTimer = int.MinValue;
        
        public override void OnActorAwake( IActor actor )
        {
            base.OnActorAwake( actor );
            
            GameData.instance.GetAssets(rawResourceCategory, _rawResources);
            
            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;

            // Any negative value is replaced by a fresh initial cooldown. This includes a value
            // restored from a save in which the timer had run past zero after failed chance rolls.
            if ( _cooldownTimer < 0 ) 
            {
                _cooldownTimer = initialCooldown.RandomInRange( false );
            }
        }
        
        private void OnDestroy()
        {
            if ( ManagerBehaviour<TimeManager>.instance != null ) 
            {
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
            }
        }

        private void OnDayEnd( GameDate gd )
        {
            // Pre-decrement: a timer of 1 reaches 0 here and the day proceeds. If the chance roll
            // below fails, the timer is not reset, so it keeps dropping below zero and the agent
            // retries on every following day.
            if ( --_cooldownTimer > 0 ) 
            {
                return;
            }
            
            if ( ManagerBehaviour<World>.instance.deterministicRandom.NextDouble() > expansionChance ) 
            {
                return;
            }
            
            // Regions go into two pools: unowned ones as auction candidates, and the human
            // player's regions other than the HQ region as purchase targets.
            List<Region> playerOwnedRegions = ListPool<Region>.Get();
            List<Region> candidateRegions = ListPool<Region>.Get();
            foreach ( var region in ManagerBehaviour<RegionManager>.instance.regions ) 
            {
                var regionOwner = ManagerBehaviour<PermitManager>.instance.GetPermitOwner( region );
                if ( regionOwner == null ) 
                {
                    // candidate region
                    candidateRegions.Add( region );
                    continue;
                }
                
                if ( regionOwner != Player.humanPlayer || region == Player.humanPlayer.hq.region ) 
                {
                    continue;
                }
                
                playerOwnedRegions.Add( region );
            }

            // Offers take precedence, and the auction branch runs only when the offer branch's
            // conditions fail. The auction branch also requires that no auction is running or
            // queued. Because of short-circuiting, the deterministic random roll is consumed only
            // when no offer is pending.
            var activePlayerPurchaseAgent = Player.activeActor.Get<LocalPlayerPurchaseOfferAgent>();
            if ( !activePlayerPurchaseAgent.HasOffer() &&
                 ManagerBehaviour<World>.instance.deterministicRandom.NextDouble() < purchasePermitChance &&
                 EvaluateRegions( playerOwnedRegions, out var bestRegion ) )
            {
                activePlayerPurchaseAgent.HandleOffer( bestRegion, actor );
            }
            else if ( ManagerBehaviour<AuctionsManager>.instance.currentAuction == null &&
                      ManagerBehaviour<AuctionsManager>.instance.auctionQueue.Count == 0 &&
                      EvaluateRegions( candidateRegions, out bestRegion ) )
            {
                ManagerBehaviour<PermitManager>.instance.AuctionPermit( player, bestRegion, fullPermitType );
            }

            // The cooldown restarts whether or not an offer or auction was made.
            _cooldownTimer = cooldown.RandomInRange( false );
        }

        /// <summary>
        /// Picks the highest-scoring region with a positive score. Returns false, with bestRegion
        /// null, when the list is empty or every score is zero. Scores are only infinity or 1, and
        /// List.Sort is not stable, so among equal scores the winner is not fixed by list order.
        /// </summary>
        private bool EvaluateRegions( List<Region> regions, out Region bestRegion )
        {
            bestRegion = null;

            var regionsEvaluation = ListPool<RegionEvaluation>.Get();
            foreach ( var region in regions )
            {
                var score = EvaluateRegion( region );
                if ( score > 0.0f )
                {
                    regionsEvaluation.Add( new RegionEvaluation( region, score ) );
                }
            }

            if ( regionsEvaluation.Count > 0 ) 
            {
                regionsEvaluation.Sort( ( x, y ) => y.score.CompareTo( x.score ) );
                bestRegion = regionsEvaluation[ 0 ].region;
            }

            ListPool<RegionEvaluation>.Return( regionsEvaluation );
            return bestRegion != null;
        }
        
        /// <summary>
        /// False once fewer than minFreeRegions regions remain without a permit. Otherwise true
        /// only when EvaluateRegion scores the region above zero.
        /// </summary>
        public bool IsInterestedIntoRegion( Region region ) 
        {
            return !TooManyRegionsTaken() && EvaluateRegion( region ) > 0f;
        }

        /// <summary>
        /// Scoring rules: 0 while the region's auction cooldown runs; positive infinity if any
        /// resource it offers is flagged by NeedsResource; 1 if no such resource exists but
        /// NeedsMoreSpace holds; otherwise 0. Example: a region offering a resource the AI owns no
        /// region for scores infinity and beats any region scoring 1.
        /// </summary>
        private float EvaluateRegion( Region region )
        {
            if ( region.permitAuctionCooldown > 0 ) 
            {
                return 0f;
            }
            
            // If we are not producing a certain resource, check if we can
            // and that we have enough availability to do it.
            foreach (var resource in region.availableResources.Keys)
            {
                if ( NeedsResource( resource ) ) 
                {
                    return float.PositiveInfinity;
                }
            }

            if ( NeedsMoreSpace() )
            {
                return 1f;
            }
            
            return 0.0f;
        }

        /// <summary>
        /// True when no owned region has the resource, or when the building of its first origin
        /// recipe cannot be built in any owned region that has it. Each path hands the pooled list
        /// back before returning.
        /// </summary>
        private bool NeedsResource( ProductDefinition resource )
        {
            List<Region> regionsWithResource = ListPool<Region>.Get();
            if (!TryGetRegionsWithResource(resource, regionsWithResource))
            {
                ListPool<Region>.Return( regionsWithResource );
                return true;
            }
            
            // now check base recipe
            var recipes = RecipeDatabase.instance.GetOriginsOfProduct( resource );
            var baseRecipeBuilding = recipes[0];
            if (!CanBuildInRegions(baseRecipeBuilding, regionsWithResource))
            {
                ListPool<Region>.Return( regionsWithResource );
                return true;
            }
            
            ListPool<Region>.Return( regionsWithResource );
            
            return false;
        }

        /// <summary>
        /// Appends to the caller's list and reports whether anything was found. The list is
        /// expected to be empty on entry.
        /// </summary>
        private bool TryGetRegionsWithResource( ProductDefinition resource, List<Region> regionsWithResource )
        {
            foreach (var region in player.ownedRegions)
            {
                if (region.IsResourceAvailable(resource))
                {
                    regionsWithResource.Add(region);
                }
            }

            return regionsWithResource.Count > 0;
        }

        /// <summary>
        /// Reads each region's cannot-build cache. A region counts if either its industrial or its
        /// rural zone has no recorded failure for this building.
        /// </summary>
        private bool CanBuildInRegions( Building building, List<Region> regions )
        {
            foreach (var region in regions)
            {
                player.zones.TryGetZones(region, out RegionZones zones);
                if (zones.industrialZone.CanBuild(building) || zones.ruralZone.CanBuild(building))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True if every owned region's industrial zone reports needing more space. Otherwise the
        /// same test is applied to the rural zones.
        /// </summary>
        private bool NeedsMoreSpace() 
        {
            if ( !NeedsMoreSpace( zones => zones.industrialZone ) )
            {
                return NeedsMoreSpace( zones => zones.ruralZone );
            }
            return true;
        }
        
        /// <summary>
        /// All-regions test: a single zone that does not need space makes the result false. With no
        /// owned regions the loop never runs and the result is true.
        /// </summary>
        private bool NeedsMoreSpace( Func<RegionZones, RegionZone> resolveZoneFunc )
        {
            foreach (var region in player.ownedRegions)
            {
                player.zones.TryGetZones(region, out RegionZones zones);
                if (!resolveZoneFunc(zones).NeedsMoreSpace())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Counts permit-free regions and stops as soon as the count reaches minFreeRegions.
        /// Example with minFreeRegions 2: free regions A and B give false at B, while a single free
        /// region gives true.
        /// </summary>
        private bool TooManyRegionsTaken()
        {
            int freeRegionsCount = 0;
            foreach ( Region region in ManagerBehaviour<RegionManager>.instance.regions )
            {
                if ( ManagerBehaviour<PermitManager>.instance.IsPermitTaken( region ) )
                {
                    continue;
                }

                if ( ++freeRegionsCount >= minFreeRegions ) 
                {
                    return false;
                } 
            }

            return true;
        }

        /// <summary>
        /// Region and score pair used only for sorting inside EvaluateRegions.
        /// </summary>
        private struct RegionEvaluation
        {
            public Region region;
            public float score;
            public RegionEvaluation( Region region, float score )
            {
                this.region = region;
                this.score = score;
            }
        }
    }
}
