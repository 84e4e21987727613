/*
 * A serializable record pairing a headquarters visuals type and tier with a tech tree category.
 */
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    [System.Serializable]
    public class HeadquatersVisualsConfigEntry
    {
        public HeadquatersVisualsType type;
        public int tier;
        [GameDataObjectProperty(typeof(TechTreeCategory))]
        public TechTreeCategory techTreeCategory;
    }
}
