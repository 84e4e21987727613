/*
 * Company shares are split into equal bundles that start out held by the company itself and are
 * priced from its stats. They change hands through two calls. PurchaseBundle runs on the agent of
 * the company whose bundle is bought. SellBundle runs on the seller's agent. Money moves through
 * MoneyManager, and ownership lives in each bundle's owner field. When one competitor ends up
 * holding every bundle after a purchase, TransferCompanyOwnership hands over the company's
 * regions, research and stakes in other companies, demolishes its HQ and kills it.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils = ProjectAutomata.Utils;

namespace ProjectAutomata
{
	[SavegameEntityComponent]
	public class CompanySharesAgent : ActorComponent
	{
		/// <summary>
		/// Saved with the game and filled only in OnWorldBecameReady, so its length stays fixed
		/// after that.
		/// </summary>
		[SavegameSerialized]
		protected List<CompanyShareBundle> _bundles = new List<CompanyShareBundle>();
		/// <summary>
		/// Caps both buy and sell prices after rounding, so the int result stays bounded.
		/// </summary>
		private const int MAX_BUNDLE_PRICE = 999000000;
		/// <summary>
		/// Number of equal bundles made for a fresh company; each gets size 1/bundleCount, e.g. 10
		/// gives 0.1 each.
		/// </summary>
		public int bundleCount = 10;
		
		[GameDataObjectProperty(typeof(MoneyBillCategory))]
		public MoneyBillCategory bundlePurchaseBillCategory;
		
		[GameDataObjectProperty(typeof(StaticWorldEventData))]
		public StaticWorldEventData shareBundleAcquiredEvent;
		
		/// <summary>
		/// With 3, selling needs at least 4 self-held bundles, because canSellBundles requires
		/// strictly more than this value.
		/// </summary>
		public int sellMinLeftBundleCount = 3;

		public ReadOnlyList<CompanyShareBundle> bundles => new ReadOnlyList<CompanyShareBundle>(_bundles);
		
		/// <summary>
		/// Counts this company's bundles that it still holds itself; bundles held by others do not
		/// count.
		/// </summary>
		public bool canSellBundles
		{
			get
			{
				var playerOwned = 0;
				foreach (var bundle in bundles)
				{
					if (bundle.owner != actor) continue;
					playerOwned++;
				}
				return playerOwned > sellMinLeftBundleCount;
			}
		}
		
		public float GetCompanyValue() => actor.Get<CompanyStats>().ComputeCompanyValue();
		
		public float GetRegionsValue() => actor.Get<CompanyStats>().ComputeRegionsValue();

		/// <summary>
		/// Price is the bundle size times the whole company value, rounded and capped, e.g. size
		/// 0.1 at value 2,500,000 gives 250,000.
		/// </summary>
		public int GetBundlePurchasePrice(CompanyShareBundle bundle) => Mathf.Min(Mathf.RoundToInt(bundle.size * GetCompanyValue()), MAX_BUNDLE_PRICE);
		
		/// <summary>
		/// Uses the regions value instead of the full company value, so the sell and buy prices of
		/// one bundle can differ.
		/// </summary>
		public int GetBundleSellPrice(CompanyShareBundle bundle) => Mathf.Min(Mathf.RoundToInt(bundle.size * GetRegionsValue()), MAX_BUNDLE_PRICE);
		
		/// <summary>
		/// Counts this company's bundles held by any actor other than itself.
		/// </summary>
		public int CountBundlesOwnedByCompetition()
		{
			int count = 0;
			foreach (var bundle in _bundles)
			{
				if (bundle.owner == actor) continue;
				count++;
			}
			return count;
		}

		public List<CompanyShareBundle> GetBundlesOwnedByCompetition(List<CompanyShareBundle> preAlloc = null)
		{
			ListPool<CompanyShareBundle>.GetIfNull(ref preAlloc);
			foreach (var bundle in bundles)
			{
				if (bundle.owner == actor) continue;
				preAlloc.Add(bundle);
			}
			return preAlloc;
		}
		
		/// <summary>
		/// Scans the given company's bundles and appends the ones this actor holds, so one list can
		/// gather results across several companies.
		/// </summary>
		public List<CompanyShareBundle> GetOwnedBundles(IPlayer company, List<CompanyShareBundle> preAlloc = null)
		{
			ListPool<CompanyShareBundle>.GetIfNull(ref preAlloc);
			foreach (var bundle in company.Get<CompanySharesAgent>().bundles)
			{
				if (bundle.owner != actor) continue;
				preAlloc.Add(bundle);
			}
			return preAlloc;
		}
		
		/// <summary>
		/// Gathers this actor's holdings in the human player and in every AI player, including
		/// bundles of its own company that it still holds.
		/// </summary>
		public List<CompanyShareBundle> GetOwnedBundles(List<CompanyShareBundle> preAlloc = null)
		{
			ListPool<CompanyShareBundle>.GetIfNull(ref preAlloc);
			GetOwnedBundles(Player.humanPlayer, preAlloc);
			foreach (var ai in ManagerBehaviour<AiPlayerManager>.instance.aiPlayers)
			{
				GetOwnedBundles(ai, preAlloc);
			}
			return preAlloc;
		}
		
		/// <summary>
		/// Like the parameterless overload, but skips this actor's own company, leaving only stakes
		/// in other companies.
		/// </summary>
		public List<CompanyShareBundle> GetOwnedBundlesExcludingMyCompany(List<CompanyShareBundle> preAlloc = null)
		{
			ListPool<CompanyShareBundle>.GetIfNull(ref preAlloc);
			if (actor != Player.humanPlayer) 
				GetOwnedBundles(Player.humanPlayer, preAlloc);
			foreach (var ai in ManagerBehaviour<AiPlayerManager>.instance.aiPlayers)
			{
				if (actor == ai) continue;
				GetOwnedBundles(ai, preAlloc);
			}
			return preAlloc;
		}

		/// <summary>
		/// Runs on the seller's agent. It checks the buyer, that the bundle's company has an HQ,
		/// that this actor owns the bundle, and the minimum-holding rule. It then charges the buyer
		/// and hands the bundle over. Each failed check logs and returns without changing anything.
		/// </summary>
		public void SellBundle(CompanyShareBundle bundle, IActor to)
		{
			if (to == null)
			{
				Debug.LogError("Trying to sell bundle to null actor!");
				return;
			}
			if (!((bundle.company as IPlayer)?.hqBuilt ?? false))
			{
				Debug.LogError("Attempted to sell bundle for company with no hq!");
				return;
			}
			if (bundle.owner != actor)
			{
				Debug.LogError("Attempted to sell bundle that another company owns!");
				return;
			}
			if (!canSellBundles)
			{
				Debug.LogWarning("Trying to sell bundle when having less owned bundles than the minimum!");
				return;
			}
			
			// The price comes from the agent of the bundle's company, which need not be this
			// agent.
			var price = bundle.company.Get<CompanySharesAgent>().GetBundleSellPrice(bundle);
			ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(to.money, actor.money, price, bundlePurchaseBillCategory,
				null, 0);
			
			bundle.owner = to;
			Debug.Log($"{actor.actorName} sold a share bundle to {to.actorName} for {price}.");
			NotifyLocalPlayer(bundle);
		}

		/// <summary>
		/// Runs on the agent of the company whose bundle is bought. The money goes to the bundle's
		/// current owner, which may be the company itself or another shareholder.
		/// </summary>
		public void PurchaseBundle(IActor purchaser, CompanyShareBundle bundle)
		{
			if (!((bundle.company as IPlayer)?.hqBuilt ?? false))
			{
				Debug.LogError("Attempted to purchase bundle for company with no hq!");
				return;
			}
			if (bundle.company != actor)
			{
				Debug.LogError("Attempted to purchase bundle for another company!");
				return;
			}
			if (bundle.owner == purchaser)
			{
				Debug.LogError(purchaser.actorName + " attempted to purchase a bundle it already owns!");
				return;
			}

			var price = GetBundlePurchasePrice(bundle);
			// Affordability is checked before any money or ownership moves, so a rejected purchase
			// leaves everything unchanged.
			if (!purchaser.money.CanPayWithoutGoingNegative(price))
			{
				Debug.LogError(purchaser.actorName + " attempted to purchase a bundle it cannot afford!");
				return;
			}
			
			ManagerBehaviour<MoneyManager>.instance.EasyMoneySend(purchaser.money, bundle.owner.money, price, bundlePurchaseBillCategory,
				null, 0);
			bundle.owner = purchaser;
			Debug.Log($"{purchaser.actorName} purchased a share bundle of {actor.actorName} for {price}.");

			// Checked after the owner is updated, so the bundle just bought counts toward a full
			// takeover.
			if (AllBundlesOwnedBySameCompetitor()) 
				TransferCompanyOwnership(purchaser);
			else NotifyLocalPlayer(bundle);

			// Dispatched even when the takeover above has already killed this company.
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new CompanySharePurchasedEvent(purchaser));
		}

		/// <summary>
		/// Fires only when the local player's own company lost a bundle to someone else. Earlier
		/// events of the same data are ended first, so the new one replaces them.
		/// </summary>
		private void NotifyLocalPlayer(CompanyShareBundle bundle)
		{
			if (shareBundleAcquiredEvent == null) return;
			if (bundle.company != Player.activeActor || bundle.owner == Player.activeActor) return;
			
			Player.activeActor.worldEvents.EndAllWithCondition(e => e.data == shareBundleAcquiredEvent);
			var args = WorldEventCreationParams.GetFromPool();
			args.forceEvent = true;
			ManagerBehaviour<WorldEventManager>.instance.TriggerStaticEvent(shareBundleAcquiredEvent, Player.activeActor.worldEvents, args);
		}
		
		/// <summary>
		/// The first bundle's owner becomes the candidate, and the check fails as soon as any
		/// bundle is self-held or held by a different actor. For example, owners A,A,A pass, while
		/// A,B,A or self,A,A fail. An empty list returns true.
		/// </summary>
		private bool AllBundlesOwnedBySameCompetitor()
		{
			IActor otherActor = null;
			foreach (var bundle in _bundles)
			{
				if (otherActor == null) otherActor = bundle.owner;
				if (bundle.owner == actor || bundle.owner != otherActor) return false;
			}

			return true;
		}
		
		/// <summary>
		/// The local actor shadows the field, cast to IPlayer. Buildings are listed before anything
		/// moves. Then regions, research and stakes in other companies pass to newOwner, the event
		/// fires and the company is killed. Only after that is a local new owner asked to sell the
		/// taken-over buildings.
		/// </summary>
		private void TransferCompanyOwnership(IActor newOwner)
		{
			var actor = (IPlayer) this.actor;
			if (!actor.hqBuilt)
			{
				Debug.LogError($"{nameof(TransferCompanyOwnership)} invoked for {actor} that didn't build hq yet!");
				return;
			}
			actor.Get<HqRelocation>()?.RestoreHq();
			Demolish.All(new List<IDemolishable> {actor.hq}, actor);
			
			List<Building> buildings = null;
			// The building list is copied only when the local player is the new owner, since only
			// that case opens the sell request.
			if (newOwner == Player.activeActor)
			{
				buildings = new List<Building>();
				buildings.AddRange(actor.buildings);
			}
			
			
			foreach (var region in ManagerBehaviour<RegionManager>.instance.regions)
			{
				if (ManagerBehaviour<PermitManager>.instance.GetPermitOwner(region) != actor) continue;
				RegionPurchaseAgent.TransferRegionOwnership(region, newOwner);
			}

			var techs = actor.techTree.GetUnlocked();
			foreach (var techTreeUnlock in techs)
			{
				newOwner.techTree.research.CompleteResearch(techTreeUnlock);
			}
			ListPool<TechTreeUnlock>.Return(techs);

			// Stakes this company held in other companies also move to newOwner, so they are not
			// lost when it is killed.
			foreach (var a in ManagerBehaviour<ActorManager>.instance.actors)
			{
				if (a is IPlayer player && player != actor)
				{
					foreach (var bundle in player.Get<CompanySharesAgent>().bundles)
					{
						if (bundle.owner != actor) continue;
						bundle.owner = newOwner;
					}
				}
			}

			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new HostileTakeoverEvent(actor, newOwner));
			actor.Kill();

			if (buildings != null && buildings.Count > 0)
				ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(
					new OpenSellCompanyBuildingsRequestEvent(buildings));

			Debug.Log("Ownership of " + actor.actorName + " was transferred to " + newOwner.actorName + ".");
		}

		public override void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			base.OnWorldBecameReady(isLoadedFromSavegame);
			// Bundles are created for new games and for savegames that carry none; a loaded game
			// that has bundles keeps them.
			if (!isLoadedFromSavegame || _bundles.Count == 0)
			{
				if (isLoadedFromSavegame && _bundles.Count == 0)
					Debug.LogWarning("No stocks bundles found in the savegame!" +
					                 "If updating from an older savegame version (< 112) this can be considered normal.");

				var size = 1f / bundleCount;
				for (int i = 0; i < bundleCount; i++)
				{
					_bundles.Add(new CompanyShareBundle(size, actor));
				}
			}
		}
		
	}
	
	/// <summary>
	/// Payload of the takeover notice sent by TransferCompanyOwnership, naming the killed company
	/// and the actor that took it over.
	/// </summary>
	public struct HostileTakeoverEvent
	{
		public IActor originalOwner;
		public IActor newOwner;

		public HostileTakeoverEvent(IActor originalOwner, IActor newOwner)
		{
			this.originalOwner = originalOwner;
			this.newOwner = newOwner;
		}
	}
}
