using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class HouseVisualization : UrbanBuildingVisualization
    {
        public List<GameObject> centralVisualizations;
        public List<GameObject> cornerVisualizations;

        [SavegameSerialized]
        private int _visualizationIndex;

        protected override GameObject GetVisualizationPrefab()
        {
            List<GameObject> visualizations = GetVisualizations(_corner);
            // The index is saved so loading shows the same house model.
            _visualizationIndex = Random.Range(0, visualizations.Count);
            return visualizations[_visualizationIndex];
        }

        /// <summary>
        /// Returns the visualization prefab we will be using to find path to the savegame vis.
        /// </summary>
        /// <returns>Specific prefab of this <see cref="UrbanBuildingVisualization"/>.</returns>
        protected override GameObject GetSavegameVisualizationPrefab()
        {
            List<GameObject> visualizations = GetVisualizations(_corner);
            // A bad saved index, for example after list edits, falls back to the first model.
            if (_visualizationIndex < 0 || _visualizationIndex >= visualizations.Count)
            {
                Debug.LogError($"Invalid visualization index {_visualizationIndex}.");
                _visualizationIndex = 0;
            }
            return visualizations[_visualizationIndex];
        }

        /// <summary>
        /// Called after <see cref="GetVisualizationPrefab"/> to get the visualization for the building at runtime.
        /// </summary>
        /// <remarks>
        /// Doesnt get called for <see cref="GetSavegameVisualizationPrefab"/>.
        /// </remarks>
        /// <param name="visualizationPrefab">The returned result from <see cref="GetVisualizationPrefab"/>.</param>
        /// <returns>The instance of <paramref name="visualizationPrefab"/> which will be used for the setuo.</returns>
        protected override GameObject GetVisualizationRuntimeInstance(GameObject visualizationPrefab)
        {
            return Instantiate(visualizationPrefab, transform);
        }

        private List<GameObject> GetVisualizations(bool corner)
        {
            List<GameObject> visualizations;
            // Corners use central models when no corner model exists.
            if (corner && cornerVisualizations.Count > 0)
            {
                visualizations = cornerVisualizations;
            }
            else
            {
                visualizations = centralVisualizations;
            }
            if (visualizations.Count == 0)
            {
                // Throws when no model list is usable, since nothing could be picked.
                throw new System.InvalidOperationException();
            }
            return visualizations;
        }
    }
}
