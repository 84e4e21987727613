/*
 * Empty DataCategory subtype, used as the category type of Formula assets.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Category/Formula Category")]
    public class FormulaCategory : DataCategory
    {
    }
}
