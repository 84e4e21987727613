/*
 * Copies AI placement scoring settings onto an AiBuildingPlacementEvaluator component. The
 * weights, the default-paths flag and type, and the tile penalty are assigned as given. The
 * network name and both metric name arrays are first resolved to game data assets through
 * ContentCreationUtil.
 */
using Newtonsoft.Json;
using ProjectAutomata;
using System.Linq;

namespace ProjectAutomata.ContentCreationModels
{
    public class CCCAiBuildingPlacementEvaluatorModel : ContentCreationComponentModel<AiBuildingPlacementEvaluator>
    {

        public float placementWeight;
        public string[] placementMetrics;

        public float pathsWeight;
        public bool enableDefaultPathsMetric;
        public AiBuildingPlacementEvaluator.DefaultPathsMetricType defaultPathsMetricType;


        public string network;
        public float placeNetworkTilePenalty;
        public string[] pathsMetrics;

        protected override void _LoadData(AiBuildingPlacementEvaluator component)
        {
            component.placementWeight = placementWeight;
            // The resolved metrics are gathered by ToList into a new List owned by the component,
            // and pathsMetrics below is built the same way.
            component.placementMetrics = ContentCreationUtil.ResolveGameDataAssets<AiBuildingPlacementEvaluationMetric>(placementMetrics).ToList();

            component.pathsWeight = pathsWeight;
            component.enableDefaultPathsMetric = enableDefaultPathsMetric;
            component.defaultPathsMetricType = defaultPathsMetricType;

            component.network = ContentCreationUtil.ResolveGameDataAsset<ConnectivityNetwork>(network);
            component.placeNetworkTilePenalty = placeNetworkTilePenalty;
            component.pathsMetrics = ContentCreationUtil.ResolveGameDataAssets<AiBuildingPlacementEvaluationMetric>(pathsMetrics).ToList();
        }
    }
}
