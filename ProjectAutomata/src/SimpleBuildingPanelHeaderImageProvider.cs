/*
 * Returns an assigned sprite as the building panel's header image.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class SimpleBuildingPanelHeaderImageProvider : MonoBehaviour, IBuildingPanelHeaderImageProvider
    {
        public Sprite sprite;

        public Sprite GetHeaderImage()
        {
            return this.sprite;
        }
    }
}
