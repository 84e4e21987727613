/*
 * Contract for a placement search. FindPlacement starts it, state reports its progress and Stop
 * halts it. HasResult and TryGetResult hand over a placement, and Dispose takes a returned
 * placement back.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public interface IPlacementFinder
    {
        PlacementFinderState state { get; }

        void FindPlacement(Building prefab, PlacementContext context, SettlementTier tier,
            List<IPlacementFinderDecorator> decorators = null);

        void Stop();
        bool HasResult();
        bool TryGetResult(Building prefab, PlacementContext context, SettlementTier tier, out Placement placement);
        void Dispose(Placement placement);
    }
}
