/*
 * Carries the outcome of a building queue request as a value, with one factory method for a failed
 * request and one for a succeeded one, each filling in only the fields that make sense for that
 * outcome.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public struct BuildingQueueRequestHandledDelegateArgs
    {
        public BuildingQueueRequestState state;
        public Building prefab;
        public Building building;
        public int tile;
        public Direction rotation;
        public List<Path> paths;
        public PlacementContext context;
        public SettlementTier tier;

        /// <summary>
        /// A failed result sets only state, prefab, context and tier, so building, paths, tile and
        /// rotation keep their defaults (null for the references, zero for tile); readers should
        /// check state before using them.
        /// </summary>
        public static BuildingQueueRequestHandledDelegateArgs Failure(Building prefab, PlacementContext context, SettlementTier tier)
        {
            return new BuildingQueueRequestHandledDelegateArgs
            {
                state = BuildingQueueRequestState.FAILED,
                prefab = prefab,
                context = context,
                tier = tier
            };
        }

        /// <summary>
        /// A succeeded result fills every field, including the placed building, its tile, its
        /// rotation and the paths that came with the placement.
        /// </summary>
        public static BuildingQueueRequestHandledDelegateArgs Success(Building prefab, Building building, int tile, Direction rotation, List<Path> paths, PlacementContext context, SettlementTier tier)
        {
            return new BuildingQueueRequestHandledDelegateArgs
            {
                state = BuildingQueueRequestState.SUCCEEDED,
                prefab = prefab,
                building = building,
                tile = tile,
                rotation = rotation,
                paths = paths,
                context = context,
                tier = tier
            };
        }
    }
}
