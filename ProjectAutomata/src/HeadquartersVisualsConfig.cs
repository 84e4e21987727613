/*
 * A data asset for one headquarters look: the replacement visualization index, a tier (tier 0 is
 * the default), tech-tree unlock requirements, a cost, and product price modifiers for buildings
 * in listed categories.
 */
using System;
using System.Collections.Generic;
using ProjectAutomata;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Headquarters Visuals Config")]
    [SavegameGameDataObject(gameDataType = "headquatersVisuals")]
    public class HeadquartersVisualsConfig : ScriptableObject
    {
        public int visualizationIndex;
        public int tier;

        [GameDataObjectProperty(typeof(TechTreeCategory))]
        public TechTreeCategory techTreeCategory;
	
        public double cost;
        public int requiredUnlocks;
	
        public PriceModifier[] priceModifiers;
	
        [Serializable]
        [LocalizedType]
        public class PriceModifier
        {
            [TextArea]
            public string groupName;
            [GameDataObjectProperty(typeof(BuildingCategory))]
            public List<BuildingCategory> categories;
            /// <summary>
            /// Percent value; Headquarters multiplies it by 0.01, so 10 means +0.1.
            /// </summary>
            public float modifier;
        }
    }
}
