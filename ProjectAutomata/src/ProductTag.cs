/*
 * Product tag asset type, stored under the productTags game data type.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Product/Tag")]
    [SavegameGameDataObject(gameDataType = "productTags")]
    public class ProductTag : Tag<ProductTag>
    {
    }
}
