/*
 * Supplies a fixed sprite, set in the inspector, as the construction bar icon.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class SimpleBuildingConstructionBarIconImageProvider : MonoBehaviour, IBuildingConstructionBarIconImageProvider
    {
        [SerializeField]
        private Sprite _icon;
        public Sprite GetIcon()
        {
            return _icon;
        }
    }
}
