/*
 * Loads a connectivity network by copying its name and enum settings. ParseGameObject builds three
 * layer hierarchies from JSON arrays, and each one's ConnectivityNetworkLayer component is stored
 * on the network.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(ConnectivityNetwork))]
	public class CCConnectivityNetworkModel : CCGameObjectEntityModel<ConnectivityNetwork>
	{
		public string networkName;
		/// <summary>
		/// Read from enum names rather than numbers through StringEnumConverter.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public BlockReason checkBlockMask;
		[JsonConverter(typeof(StringEnumConverter))]
		public ConnectivityMode connectivityMode;
		public JArray previewLayer;
		public JArray realityLayer;
		public JArray buildingConnectionsPreviewLayer;
		public string waypointSet;

		public override void LoadData()
		{
			obj.networkName = this.networkName;
			obj.checkBlockMask = this.checkBlockMask;
			obj.connectivityMode = connectivityMode;
			var preview = ParseGameObject(previewLayer, "Preview", true);
			var reality = ParseGameObject(realityLayer, "Reality", true);
			var buildingConnectionsPreview = ParseGameObject(buildingConnectionsPreviewLayer, "BuildingConnectionsPreview", true);

			// GetComponent returns null when the built object has no ConnectivityNetworkLayer,
			// which leaves that layer field null.
			obj.previewLayer = preview.GetComponent<ConnectivityNetworkLayer>();
			obj.realityLayer = reality.GetComponent<ConnectivityNetworkLayer>();
			obj.buildingConnectionsPreviewLayer = buildingConnectionsPreview.GetComponent<ConnectivityNetworkLayer>();
		}
	}
}
