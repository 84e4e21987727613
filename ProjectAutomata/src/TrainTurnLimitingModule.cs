using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// limits pathfinding so trains won't be able to turn in arbitrary angles
    /// </summary>
    public class TrainTurnLimitingModule : ConnectivityNetworkLayerModule
    {
        public override void Initialize(bool isLoadedFromSavegame)
        {
            //nothing to do here
        }

        public override void OnPathfinderInitialize()
        {
            // The flag is set on both the runtime and the build pathfinders, so planned track
            // obeys the same turn limit as moving trains.
            network.realityLayer.pathfinder.standardArguments.options |=
                PathfinderOptions.PROHIBIT_NON_45DEGREE_TURNS;

            network.realityLayer.buildPathfinder.standardArguments.options |=
                PathfinderOptions.PROHIBIT_NON_45DEGREE_TURNS;
        }
    }
}
