/*
 * Asset that names the option asset for each known setting. The screens pass each field's id,
 * which is the asset name, to the options UI to read or test a value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu( menuName = "Rise of Industry/UI/New Game Options/Option List")]
    public class NewGameOptionList : ScriptableObject
    {
        public NewGameOption scenarioId;
        public NewGameOption scenarioName;
        /// <summary>
        /// Read as river straightness, one minus this option's value; rivers below supplies the
        /// river count instead.
        /// </summary>
        public NewGameOption riverFrequency;
        /// <summary>
        /// Feeds both the resources amount index and the ruins region ratio index.
        /// </summary>
        public NewGameOption resourceAmounts;
        public NewGameOption scenarioDescription;
        
        public NewGameOption staticBatching;
        public NewGameOption roadOrientation;
        public NewGameOption seed;
        
        public NewGameOption aiNumber;
        public NewGameOption mapSize;
        public NewGameOption settlementNames;
        
        public NewGameOption techTree;
        public NewGameOption objectives;
        public NewGameOption events;
        public NewGameOption buildings;
        public NewGameOption dispatch;
        
        public NewGameOption eventDifficulty;
        public NewGameOption infiniteResources;
        public NewGameOption startingLoan;
        /// <summary>
        /// The difficulty builder takes the first entry whose asset name is registered in GameData.
        /// </summary>
        public NewGameOption[] pollutionIntensities;
        /// <summary>
        /// Read at the selected index of mapSize and multiplied into the pollution intensity.
        /// </summary>
        public NewGameOption mapSizePollutionIntensity;
        public NewGameOption prices;
        public NewGameOption resourceFrequency;
        public NewGameOption terraforming;
        public NewGameOption traffic;
        public NewGameOption upkeep;
        public NewGameOption easyChains;
        /// <summary>
        /// Used by heightmap validation and by the heightmap, resources and regions
        /// world-generation overrides.
        /// </summary>
        public NewGameOption heightmap;
        public NewGameOption assistant;
        public NewGameOption lakes;
        public NewGameOption smoothing;
        public NewGameOption coastAmount;
        public NewGameOption rivers;
        public NewGameOption terrainFlatness;
        public NewGameOption coastalRoughness;
        public NewGameOption aiNames;

    }
}
