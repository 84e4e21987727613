/*
 * Supplies a network's visualization prefabs, letting the current theme's provider answer instead
 * of the serialized array whenever it has one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(menuName = "Rise of Industry/Networks/Visualization List")]
    public class ConnectivityNetworkVisualizationList : ScriptableObject
    {
        [SerializeField]
        private GameObject[] visualizations;

        /// <summary>
        /// Appends to preAlloc without clearing it, taking a pooled list when none is passed.
        /// </summary>
        public List<GameObject> GetVisualizations(List<GameObject> preAlloc = null)
        {
            ListPool<GameObject>.GetIfNull(ref preAlloc);

            var provider = ThemeManager.instance.theme.GetVisualizationProvider(this);
            if (provider != null)
            {
                return provider.GetAllVisualizations(preAlloc);
            }

            foreach (var viz in visualizations)
            {
                preAlloc.Add(viz);
            }

            return preAlloc;
        }
    }
}
