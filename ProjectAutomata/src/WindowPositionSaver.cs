/*
 * Saves a RectTransform's anchored position in PlayerPrefs under key, stored as "x|y" text. Awake
 * restores it only if the key exists. Update writes it again on every frame the transform reports
 * hasChanged.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class WindowPositionSaver : MonoBehaviour
    {
        public RectTransform windowTransform;
        public string key;

        private void Awake()
        {
            if (!PlayerPrefs.HasKey(key))
            {
                return;
            }

            var savedPosition = PlayerPrefs.GetString(key, "0|0").Split('|');
            
            windowTransform.anchoredPosition = new Vector2(float.Parse(savedPosition[0]), float.Parse(savedPosition[1]));
        }

        private void Update()
        {
            if (windowTransform.hasChanged)
            {
                var newPosition = windowTransform.anchoredPosition;
                PlayerPrefs.SetString(key, newPosition.x + "|" + newPosition.y);
            }
        }
    }
}
