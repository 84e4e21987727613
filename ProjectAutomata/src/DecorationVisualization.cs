using UnityEngine;

namespace ProjectAutomata
{
    [SavegameEntityComponent]
    public class DecorationVisualization : UrbanBuildingVisualization
    {
        public GameObject visualization;

        protected override GameObject GetVisualizationPrefab()
        {
            return visualization;
        }

        /// <summary>
        /// Returns the visualization prefab we will be using to find path to the savegame vis.
        /// </summary>
        /// <returns>Specific prefab of this <see cref="UrbanBuildingVisualization"/>.</returns>
        protected override GameObject GetSavegameVisualizationPrefab()
        {
            return visualization;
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
            // Returns the prefab field itself rather than a copy.
            return visualization;
        }
    }
}
