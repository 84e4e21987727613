/*
 * A data category asset saved under the "helpCategories" game data type.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameGameDataObject(gameDataType = "helpCategories")]
    [CreateAssetMenu(menuName = "Rise of Industry/Category/Help Category")]
    public class HelpCategory : DataCategory
    {
    }
}
