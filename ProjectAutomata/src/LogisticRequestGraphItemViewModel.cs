/*
 * Binds one network graph against one logistic request for the UI. It shows the graph's icon and
 * name, whether any of its users reach the request's endpoint, and whether the request allows the
 * graph. It also adds or removes that permission, keyed by the graph's prefab.
 */
using System;
using BehaviorDesigner.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata {
	/// <summary>
	/// View model for network graph items on logistic requests (in the "LogisticRequestsModuleViewModel.cs" component)
	/// </summary>
	public class LogisticRequestGraphItemViewModel : MonoBehaviour {

		#region View bound properties

		public NetworkGraph graph { get; set; }
		public LogisticRequest request { get; set; }

		public SVGImporter.SVGAsset graphIcon => prefabUser?.graphIcon;
		public string prefabName => graph?.prefab.buildingName;
		public int vehicleCapacity => _user?.vehicleCapacity ?? 0;
		/// <summary>
		/// Reading this also stores the found user in _user through the out parameter.
		/// vehicleCapacity therefore reflects the user from the most recent anyInRange read, and is
		/// 0 before any user has been found.
		/// </summary>
		public bool anyInRange => graph?.TryGetInRange(request.endpoint, out _user) ?? false;
		/// <summary>
		/// Permission is tracked per graph prefab, not per graph instance.
		/// </summary>
		public bool allowed => anyInRange && request.allowedGraphs.Contains(graph.prefab);
		public bool disallowed => anyInRange && !allowed;
		
		#endregion

		#region Convenient delegate getters

		private LazyComponentRef<LogisticNetworkUser> _prefabUser;
		private LogisticNetworkUser _user;

		private LogisticNetworkUser prefabUser => graph == null ? null : _prefabUser.Get(graph.prefab);
		
		#endregion


		public void AllowGraph(NetworkGraph graph) { request.AllowGraph(graph.prefab); }
		public void DisallowGraph(NetworkGraph graph) { request.DisallowGraph(graph.prefab); }
	}
}
