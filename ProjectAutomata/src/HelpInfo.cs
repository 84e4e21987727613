/*
 * Asset holding the text and optional image of one help entry and its help category. It also holds
 * a guid that HelpManager turns into the PlayerPrefs key for a permanent dismissal.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    /// <summary>
    /// Container for help information.
    /// </summary>
    [CreateAssetMenu(fileName = "New Help Info", menuName = "Rise of Industry/Help/Info")]
    [SavegameGameDataObject(gameDataType = "helpInfos")]
    public class HelpInfo : ScriptableObject, IGameDataObject
    {
        /// <summary>
        /// FormerlySerializedAs keeps values serialized under the old field name "category".
        /// </summary>
        [GameDataObjectProperty(typeof(HelpCategory))]
        [FormerlySerializedAs("category")]
        public HelpCategory _category;

        /// <summary>
        /// Set when the asset is created and then serialized. Changing it makes a globally
        /// dismissed entry appear again.
        /// </summary>
        [NonLocalizedField]
        public string guid = System.Guid.NewGuid().ToString();

        public string groupName => this._category.groupName;

        public DataCategory category => this._category;

        [TextArea]
        public string info;

        public Texture image;
    }
}
