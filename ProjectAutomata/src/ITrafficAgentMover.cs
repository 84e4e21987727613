/*
 * Describes a vehicle moving on a connectivity network, giving its occupied tiles, the tile ahead
 * and an event when it starts moving.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    public interface ITrafficAgentMover
    {
        event Action onVehicleMoveStarted;
        List<int> GetOccupiedTiles();
        int GetTileInFrontOfMover();

        ConnectivityNetwork network { get; }
        Vehicle vehicle { get; }
    }
}
