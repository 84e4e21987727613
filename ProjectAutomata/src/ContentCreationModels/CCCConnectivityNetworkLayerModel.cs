/*
 * Maps a connectivity network layer definition onto a ConnectivityNetworkLayer and its
 * visualizations component. StringEnumConverter lets the enum fields be written in JSON as names.
 * _LoadData copies the block reason, the tile-update and pathfinding flags, both indexing methods
 * and the connection cost, and resolves the base visualization list by name. It then takes the
 * existing ConnectivityNetworkLayerVisualizations, or adds one, and sets its color and blend mode.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Rendering;

namespace ProjectAutomata.ContentCreationModels
{
	/// <summary>
	/// The pathfinder, graph and supressVisualizationErrors fields are listed so that validation
	/// does not report them as missing from this model.
	/// </summary>
	[ContentCreationComponentModel(componentType=typeof(ConnectivityNetworkLayer))]
	[CCMValidationSupressMissingFields("pathfinder", "pathfinderGraph", "buildPathfinder", "buildPathfinderGraph", "supressVisualizationErrors")]
	public class CCCConnectivityNetworkLayerModel : ContentCreationComponentModel<ConnectivityNetworkLayer>
	{
		/* fields */
		[JsonConverter(typeof(StringEnumConverter))]
		public BlockReason layerBlockReason;
		/// <summary>
		/// Only some fields are copied in _LoadData; doNotSaveData, the shadow mode and the layer
		/// lists are not set here.
		/// </summary>
		public bool doNotSaveData;
		public bool triggerTileUpdate = true;
		public bool hasPathfinding = true;
		public bool hasBuildPathfinding = true;
		[JsonConverter(typeof(StringEnumConverter))]
		public NodeIndexingMethod pathfindingIndexing;
		[JsonConverter(typeof(StringEnumConverter))]
		public NodeIndexingMethod buildPathfindingIndexing;
		public string baseVisualizations;
		public UnityEngine.Color visualizationColor;
		[JsonConverter(typeof(StringEnumConverter))]
		public StandardShaderUtils.BlendMode visualizationBlendMode;
		[JsonConverter(typeof(StringEnumConverter))]
		public UnityEngine.Rendering.ShadowCastingMode visualizationShadowCasting;
		public string[] visualizationConnectivityConcatLayers;
		public string[] visualizationSupressors;
		public double connectionCost;
		
		/* load data */
		protected override void _LoadData(ConnectivityNetworkLayer component) {
			
			component.layerBlockReason = this.layerBlockReason;
			component.triggerTileUpdate = this.triggerTileUpdate;
			component.hasPathfinding = this.hasPathfinding;
			component.hasBuildPathfinding = this.hasBuildPathfinding;
			component.pathfindingIndexing = this.pathfindingIndexing;
			component.buildPathfindingIndexing = this.buildPathfindingIndexing;
			// Unlike the other name lookups in these models, baseVisualizations goes through
			// ResolveAsset instead of ResolveGameDataAsset.
			component.baseVisualizations = ContentCreationUtil.ResolveAsset<ConnectivityNetworkVisualizationList>(baseVisualizations);
			component.connectionCost = connectionCost;
			// The layer draws through its visualizations component, which it looks up on Awake.
			var viz = component.GetComponent<ConnectivityNetworkLayerVisualizations>() ?? component.gameObject.AddComponent<ConnectivityNetworkLayerVisualizations>();
			viz.visualizationColor = visualizationColor;
			viz.visualizationBlendMode = visualizationBlendMode;
			// Both layer arrays are replaced with new empty arrays on every load, so any layers
			// the component held before are dropped.
			viz.visualizationConnectivityConcatLayers = new ConnectivityNetworkLayer[0];
			viz.visualizationSuppressors = new ConnectivityNetworkLayer[0];
		}
	}
}
