/*
 * Loads a waypoint set by assigning the data's array directly, so the model and the object share
 * one array.
 */
using UnityEngine;

namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationModel(entityType = typeof(ConnectivityWaypointSet))]
	public class CCConnectivityWaypointSetModel : CCGameObjectEntityModel<ConnectivityWaypointSet>
    {
		public ConnectivityWaypointSet.WaypointSet[] pointSets;

		public override void LoadData()
		{
			obj.pointSets = this.pointSets;
		}
    }
}
