/*
 * Wraps two instances of one placement-finder prefab for an actor. The primary instance runs
 * searches that callers poll through HasResult and TryGetResult. The secondary instance serves the
 * blocking TryFindPlacement calls. Both are created and bound to the actor's shared pathfinder in
 * OnWorldBecameReady, so every other member needs that call to have run first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class ActorPlacementFinder : ActorComponent, IPlacementFinder
	{
		public PlacementFinder placementFinder;

		private PlacementFinder _placementFinderInstance;
		private PlacementFinder _secondaryFinder;

		public PlacementFinderState state => _placementFinderInstance.state;
		/// <summary>
		/// Uses Unity's object truth test, which is false until OnWorldBecameReady has instantiated
		/// the primary finder and false again once that finder is destroyed.
		/// </summary>
		public bool                 initialized => _placementFinderInstance;

		public void FindPlacement(Building prefab, PlacementContext context, SettlementTier tier, List<IPlacementFinderDecorator> decorators = null)
		{
			_placementFinderInstance.FindPlacement(prefab, context, tier, decorators);
		}

		public bool TryFindPlacement(Building prefab, PlacementContext context, SettlementTier tier, List<IPlacementFinderDecorator> decorators, out Placement placement)
		{
			// Spins on the calling thread, polling for a result while the secondary finder reports
			// SEARCHING. If the search ends without a result, placement stays null.
			_secondaryFinder.FindPlacement(prefab, context, tier, decorators);
			placement = null;
			while (_secondaryFinder.state == PlacementFinderState.SEARCHING)
			{
				if (_secondaryFinder.TryGetResult(prefab, context, tier, out placement))
				{
					// Waits for STOPPED so the next call starts from a finished finder.
					while (_secondaryFinder.state != PlacementFinderState.STOPPED) {}
					return true;
				}
			}

			while (_secondaryFinder.state != PlacementFinderState.STOPPED) {}
			return false;
		}

		/// <summary>
		/// Runs the same blocking search with no decorators.
		/// </summary>
		public bool TryFindPlacement(Building prefab, PlacementContext context, SettlementTier tier, out Placement placement)
		{
			return TryFindPlacement(prefab, context, tier, null, out placement);
		}

		public bool HasResult()
		{
			return _placementFinderInstance.HasResult();
		}

		public bool TryGetResult(Building prefab, PlacementContext context, SettlementTier tier, out Placement placement)
		{
			return _placementFinderInstance.TryGetResult(prefab, context, tier, out placement);
		}

		public void Dispose(Placement placement)
		{
			_placementFinderInstance.Dispose(placement);
		}

		public void Stop()
		{
			_placementFinderInstance.Stop();
			_secondaryFinder.Stop();
		}

		public override void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			base.OnWorldBecameReady(isLoadedFromSavegame);

			_placementFinderInstance = Instantiate(placementFinder);
			_placementFinderInstance.Initialize(actor, actor.sharedPathfinder);
			_secondaryFinder = Instantiate(placementFinder);
			_secondaryFinder.Initialize(actor, actor.sharedPathfinder);
		}
	}
}
