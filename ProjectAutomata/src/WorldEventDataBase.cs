/*
 * Holds the authoring fields shared by world event assets: name, description, icon, the months
 * when the event may occur, catalyst buildings and trigger mode.
 */
using System.Collections.Generic;
using SVGImporter;
using UnityEngine;

namespace ProjectAutomata
{
    [System.Serializable]
    public class WorldEventDataBase : ScriptableObject
    {
        [Header("General")]
        public string eventName;
        [TextArea]
        public string description;
        public SVGAsset icon;
        /// <summary>
        /// Stored as Month bit flags, so one int can select several months.
        /// </summary>
        [EnumFlags(typeof(Month))]
        public int when;

        [GameDataObjectProperty(typeof(Building))]
        [Header("Catalysts")]
        public List<Building> catalystBuildings;

        public WorldEventTriggerMode triggerMode;
    }
}
