using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Inherit from this class if your building pollution is affected by pollution
    /// </summary>
    public abstract class BuildingPollutionEffect : BuildingBehaviour, IBuildingCreatedCallbackReceiver
    {
        protected List<Int2> _affectedCoords = new List<Int2>();

        /// <summary>
        /// code to be executed when pollution is being checked for building
        /// </summary>
        public abstract void ApplyPollutionEffect();

        /// <summary>
        /// Initialize our building so we can optimize pollution checking with only necessary tiles rather than whole map
        /// </summary>
        /// <param name="building"></param>
        public void OnCreated(Building building)
        {
            // Affected coordinates are collected once at creation. Later pollution checks look
            // only at these tiles.
            InitializeAffectedCoords(_affectedCoords);
        }

        /// <summary>
        /// Subclasses may override this to narrow the tile set, for example to water tiles.
        /// </summary>
        protected virtual void InitializeAffectedCoords(List<Int2> affectedCoords)
        {
            var affectedTiles = ListPool<int>.Get();
            building.topology.GetAffectedTiles((ICollection<int>) affectedTiles);
            foreach (var at in affectedTiles)
            {
                affectedCoords.Add(Tile.GetCoordinates(at));
            }
            ListPool<int>.Return(affectedTiles);
        }

    }
}
