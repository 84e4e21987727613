/*
 * A disconnected harvester whose speed is only its efficiency, ignoring resource nodes.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class Field : DisconnectedHarvester
    {
        protected override float GetProductionSpeed()
        {
            return _efficiency;
        }
    }
}
