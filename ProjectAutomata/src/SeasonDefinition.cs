/*
 * Describes one season as an asset: its name, start and end months, icon, text, the world event it
 * triggers, and the post-processing profile blended in while it is active.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SVGImporter;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    [System.Serializable]
    [SavegameGameDataObject(gameDataType = "seasons")]
    [CreateAssetMenu(menuName = "Rise of Industry/Season")]
    public class SeasonDefinition : ScriptableObject
    {
        public string seasonName;
        public int startMonth;
        public int endMonth;
        public SVGImage icon;
        public string description;
        public StaticWorldEventData seasonEvent;
        public PostProcessProfile postProcessProfile;
    }
}
