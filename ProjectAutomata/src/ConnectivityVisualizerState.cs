/*
 * Asset holding directory and prefix strings plus a target VisualizationGroup, reached through a
 * lazily loaded shared instance.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class ConnectivityVisualizerState : ScriptableObject {
        private const string DEFAULT_ASSET_NAME = "ConnectivityVisualizerState";
        private static ConnectivityVisualizerState _instance;

        /// <summary>
        /// Resources.Load returns null when no asset of that name exists, so the cache stays empty
        /// and every later call tries the load again.
        /// </summary>
        public static ConnectivityVisualizerState Get() {
            if (!_instance) {
                _instance = Resources.Load<ConnectivityVisualizerState>(DEFAULT_ASSET_NAME);
            }

            return _instance;
        }

        [HideInInspector] public string artDirectory;
        [HideInInspector] public string artPrefix;
        [HideInInspector] public string prefabDirectory;
        [HideInInspector] public string prefabPrefix = "2130_Track_";

        [HideInInspector] public VisualizationGroup targetGroup;
    }
}
