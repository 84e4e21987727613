/*
 * Lets an AI player buy company share bundles on a randomized schedule. Each day-end tick from
 * TimeManager counts down a cooldown in days; when it runs out, the cooldown is redrawn and one
 * purchase attempt runs. An attempt first asks GetBundlesOwnedByCompetition for bundles of the
 * AI's own company. If one is affordable, the AI buys it with probability
 * purchaseOwnBundlesChance. Otherwise it picks one affordable bundle, either from a company it
 * already holds shares in or from one it holds none of, and buys through that bundle's company
 * agent. Affordability compares a bundle's price with a fraction of the price of this agent's
 * first bundle.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// This component allows AI players to buy their own and other players' company stocks.
    /// </summary>
    [SavegameEntityComponent]
    public class AiPlayerCompanySharesAgent : CompanySharesAgent
    {
        /// <summary>
        /// Selects whether FindAffordableBundle keeps companies for which GetOwnedBundles filled
        /// the list (ALREADY_OWNED_COMPANY) or left it empty (NEW_COMPANY).
        /// </summary>
        enum FindAfforableBundleBehaviour
        {
            ALREADY_OWNED_COMPANY,
            NEW_COMPANY
        }

        /// <summary>
        /// Both ranges are in months, and each draw is multiplied by 30 to get days, so a draw of 4
        /// gives a 120-day cooldown. The initial range applies only to a fresh game; the other
        /// applies after each attempt.
        /// </summary>
        public RangedInt purchaseInitialCooldownInMonths;
        public RangedInt purchaseCooldownInMonths;
        /// <summary>
        /// Probability of buying back an affordable own-company bundle, compared against
        /// Random.value in [0, 1].
        /// </summary>
        [Range(0f, 1f)]
        public float purchaseOwnBundlesChance = 0.5f;
        /// <summary>
        /// When both kinds of candidate exist, this is the probability of preferring a company
        /// already invested in. It is tested against the same random draw as
        /// purchaseOwnBundlesChance.
        /// </summary>
        [Range(0f, 1f)]
        public float purchaseFromAlreadyOwnedCompanyChance = 0.75f;
        /// <summary>
        /// The largest fraction of the reference price that a bundle may cost. With 0.2 and a
        /// reference price of 10000, bundles priced up to 2000 qualify.
        /// </summary>
        public float bundlePriceThreshold = 0.2f;

        /// <summary>
        /// Days left until the next purchase attempt. It is saved, so a loaded game resumes the
        /// countdown instead of redrawing it.
        /// </summary>
        [SavegameSerialized]
        private int _cooldownInDays;

        /// <summary>
        /// Scratch lists reused across calls; each is cleared before it is filled.
        /// </summary>
        private List<CompanyShareBundle> _tempBundles = new List<CompanyShareBundle>();
        private List<CompanyShareBundle> _tempAffordableBundles = new List<CompanyShareBundle>();

        public override void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            base.OnWorldBecameReady(isLoadedFromSavegame);

            // Only a fresh game draws the initial cooldown; a loaded game keeps the saved value.
            if (!isLoadedFromSavegame)
            {
                _cooldownInDays = purchaseInitialCooldownInMonths.RandomInRange(false) * 30;
            }

            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }

        private void OnDestroy()
        {
            // Unsubscribing is skipped when no TimeManager instance exists.
            if (ManagerBehaviour<TimeManager>.instance != null)
            {
                ManagerBehaviour<TimeManager>.instance.onDayEnd -= OnDayEnd;
            }
        }

        private void OnDayEnd(GameDate gd)
        {
            DailyTick();
        }

        private void DailyTick()
        {
            // Pre-decrement: a cooldown of 1 reaches 0 on this tick and falls through to a
            // purchase, and a value already at 0 or below also falls through.
            if (--_cooldownInDays > 0)
            {
                return;
            }

            // The next cooldown is drawn before the attempt, so the schedule continues whether or
            // not anything is bought.
            _cooldownInDays = purchaseCooldownInMonths.RandomInRange(false) * 30;

            PurchaseBundle();
        }

        private void PurchaseBundle()
        {
            Debug.Log($"{actor} attempting to purchase stocks.");

            var purchasedBundle = FindAffordableBundleFromOwnCompany();
            // One draw serves both decisions below. With the defaults 0.5 and 0.75, if an
            // own-company bundle existed but was skipped, chance is at least 0.5, so the
            // already-owned candidate wins only for chance in [0.5, 0.75).
            var chance = Random.value;
            if (purchasedBundle != null && chance < purchaseOwnBundlesChance)
            {
                Debug.Log($"{actor} decided to purchase back stocks from {purchasedBundle.owner}.");
                PurchaseBundle(purchasedBundle);
                return;

            }

            // Both kinds of candidate are looked up even when only one will be used; each is a
            // random pick among qualifying companies.
            var bundleFromAlreadyOwnedCompany =
                FindAffordableBundle(FindAfforableBundleBehaviour.ALREADY_OWNED_COMPANY);
            var bundleFromNewCompany = FindAffordableBundle(FindAfforableBundleBehaviour.NEW_COMPANY);
            
            // When only one kind exists, it is taken regardless of chance. When neither exists,
            // purchasedBundle stays null and nothing is bought.
            if (bundleFromAlreadyOwnedCompany != null && bundleFromNewCompany != null)
            {
                purchasedBundle = chance < purchaseFromAlreadyOwnedCompanyChance
                    ? bundleFromAlreadyOwnedCompany
                    : bundleFromNewCompany;
            }
            else if (bundleFromAlreadyOwnedCompany != null)
            {
                purchasedBundle = bundleFromAlreadyOwnedCompany;
            }
            else
            {
                purchasedBundle = bundleFromNewCompany;
            }

            if (purchasedBundle != null)
            {
                Debug.Log($"{actor} decided to purchase stocks of {purchasedBundle.company}.");
                PurchaseBundle(purchasedBundle);
                return;
            }

            Debug.Log($"{actor} could not find any stocks to purchase.");
        }

        private CompanyShareBundle FindAffordableBundleFromOwnCompany()
        {
            _tempBundles.Clear();

            GetBundlesOwnedByCompetition(_tempBundles);

            // Returns the first affordable bundle in list order, or null if the list is empty or
            // none qualifies.
            return CanAffordAnyBundle(_tempBundles, out var affordableBundle) ? affordableBundle : null;
        }

        private CompanyShareBundle FindAffordableBundle(FindAfforableBundleBehaviour behaviour)
        {
            _tempAffordableBundles.Clear();

            // Collects at most one candidate per other actor, then picks one of them at random.
            foreach (var otherActor in ManagerBehaviour<ActorManager>.instance.actors)
            {
                if (actor == otherActor)
                {
                    continue;
                }

                // A company's shares are on sale once its headquarters stands (the purchase refuses them before).
                if (!(otherActor is IPlayer otherPlayer) || !otherPlayer.hqBuilt)
                {
                    continue;
                }

                // _tempBundles is refilled for every actor, and its count alone decides whether
                // the company counts as already owned or new.
                _tempBundles.Clear();
                GetOwnedBundles(otherPlayer, _tempBundles);
                
                if (behaviour == FindAfforableBundleBehaviour.ALREADY_OWNED_COMPANY && _tempBundles.Count > 0 ||
                    behaviour == FindAfforableBundleBehaviour.NEW_COMPANY && _tempBundles.Count == 0)
                {
                    // Only the company's first bundle not held by this actor is examined. It is
                    // added if affordable, and either way the loop stops, so a company whose first
                    // such bundle is too expensive yields no candidate even if a cheaper one
                    // follows.
                    foreach (var bundle in otherPlayer.Get<CompanySharesAgent>().bundles)
                    {
                        if (bundle.owner != actor)
                        {
                            if (!CanAffordBundle(bundle))
                            {
                                break;
                            }

                            _tempAffordableBundles.Add(bundle);
                            break;
                        }
                    }
                }
            }

            // An empty list yields null instead of a random pick.
            return _tempAffordableBundles.Count == 0
                ? null
                : _tempAffordableBundles.RandomItem(false);
        }

        private void PurchaseBundle(CompanyShareBundle bundle)
        {
            // The bundle forwards to its company's CompanySharesAgent.PurchaseBundle, with this
            // actor as the buyer.
            bundle.Purchase(actor);
        }

        public bool CanAffordBundle(CompanyShareBundle bundle)
        {
            // The reference is the purchase price of bundles[0] from this agent's own list, the
            // same for every candidate, so that list must be non-empty. Rounding happens after
            // scaling: 9997 * 0.2 = 1999.4 gives 1999.
            var thresholdAmount = Mathf.RoundToInt(GetBundlePurchasePrice(bundles[0]) * bundlePriceThreshold);

            // The comparison is inclusive, so a price equal to the threshold counts as affordable.
            return (bundle.GetPrice() <= thresholdAmount);
        }

        /// <summary>
        /// The bundles parameter hides the inherited field here, but CanAffordBundle still takes
        /// its reference price from the field.
        /// </summary>
        public bool CanAffordAnyBundle(List<CompanyShareBundle> bundles, out CompanyShareBundle affordableBundle)
        {
            affordableBundle = null;

            foreach (var bundle in bundles)
            {
                if (CanAffordBundle(bundle))
                {
                    affordableBundle = bundle;
                    return true;
                }
            }

            return false;
        }
    }
}
