/*
 * Empty data-category asset type that InputButton assets reference as their category.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Input/Category")]
    [SavegameGameDataObject(gameDataType = "buttonCategories")]
    public class ButtonCategory : DataCategory
    {
    }
}
