/*
 * Serializable decoration set: candidate building prefabs plus a density that the Unity inspector
 * limits to the range 0 to 1.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
    [Serializable]
    public struct SettlementDecorationConfig
    {
        [GameDataObjectProperty(typeof(Building))]
        public Building[] prefabs;
        [Range(0f, 1f)]
        public float  density;
    }
}
