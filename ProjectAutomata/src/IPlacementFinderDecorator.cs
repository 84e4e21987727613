/*
 * Adds suggested candidate tiles for a placement search into a caller-supplied list.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public interface IPlacementFinderDecorator
    {
        void GetSuggestedTiles(Building prefab, PlacementContext context, IActor owner, List<int> suggestedTiles);
    }
}
