/*
 * Wraps one tile of a connectivity network so the demolition system can treat it like any other
 * demolishable. Instances come from a shared pool, and Init binds each one to a tile, looks up
 * that tile's visualization and records each child renderer's material. Highlighting swaps those
 * renderers to the demolish material, and un-highlighting puts back the recorded ones. Demolishing
 * removes the tile from the network's reality layer. DestroyDemolishable returns the wrapper to
 * the pool, and the pool restores its materials on the way in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class ConnectivityDemolishable : IDemolishable, IDemolishableRenderer
	{
		/// <summary>
		/// Maps each child renderer to the shared material it had when Init ran, so
		/// OnDisableHighlight can undo the highlight.
		/// </summary>
		private Dictionary<MeshRenderer, Material> materialBackup = new Dictionary<MeshRenderer, Material>(); //GC calls

		public GameObject visualization;
		ConnectivityNetwork _network;
		int _tileIndex;
		public double refundAmount => 0f;
		GameObject IDemolishable.visualization => visualization;
		public bool requiresPopup => false;

		/// <summary>
		/// Any network whose name is not exactly "Roads" gets the rail sound.
		/// </summary>
		public string demolishSound => _network.networkName == "Roads" ? "DemolishRoad" : "DemolishRail";

		public Transform transform => visualization.transform;
		public IDemolishableRenderer demolishableRenderer => this;

		/// <summary>
		/// Returning an instance runs OnReturnToPool, so its visualization gets its recorded
		/// materials back before reuse.
		/// </summary>
		public static ObjectPool<ConnectivityDemolishable> pool = new ObjectPool<ConnectivityDemolishable>(
			() => new ConnectivityDemolishable(),
			obj => { obj.OnReturnToPool(); });

		private void OnReturnToPool()
		{
			OnDisableHighlight();
		}

		/// <summary>
		/// Call this after taking an instance from the pool. It rebinds the tile and re-records the
		/// visualization's current materials, so calling it while the tile is highlighted would
		/// record the demolish material as the original.
		/// </summary>
		public void Init(ConnectivityNetwork network, int tileIndex)
		{
			_network = network;
			_tileIndex = tileIndex;
			visualization = _network.realityLayer.viz.GetVisualization(_tileIndex);

			materialBackup.Clear();
			List<MeshRenderer> renderers = ListPool<MeshRenderer>.Get();
			visualization.GetComponentsInChildren(renderers);
			foreach (MeshRenderer renderer in renderers)
			{
				materialBackup.Add(renderer, renderer.sharedMaterial);
			}

			ListPool<MeshRenderer>.Return(renderers);
		}

		public void OnDemolish(IActor demolisher)
		{
			_network.realityLayer.Remove(_tileIndex, true);
		}

		public void OnEnableHighlight()
		{
			List<MeshRenderer> renderers = ListPool<MeshRenderer>.Get();
			visualization.GetComponentsInChildren(renderers);

			foreach (MeshRenderer renderer in renderers)
			{
				renderer.sharedMaterial = DemolishBuildMode.instance.demolishMaterial;
			}

			ListPool<MeshRenderer>.Return(renderers);
		}

		public void OnDisableHighlight()
		{
			List<MeshRenderer> renderers = ListPool<MeshRenderer>.Get();
			visualization.GetComponentsInChildren(renderers);
			foreach (MeshRenderer renderer in renderers)
			{
				renderer.sharedMaterial = materialBackup[renderer];
			}

			ListPool<MeshRenderer>.Return(renderers);
		}

		public void UpdateHighlightRenderer()
		{
			// Does nothing
		}

		public void DestroyDemolishable()
		{
			pool.Return(this);
		}

		/// <summary>
		/// Two wrappers are equal when they name the same tile of the same network, and GetHashCode
		/// combines the same two values, so separate wrappers for one tile count as duplicates in
		/// hash lookups.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is ConnectivityDemolishable))
			{
				return false;
			}

			ConnectivityDemolishable other = (ConnectivityDemolishable) obj;
			return (other._tileIndex == _tileIndex) && (other._network == _network);
		}

		public override int GetHashCode()
		{
			return Utils.CombineHashCodes((_network == null) ? 0 : _network.GetHashCode(), _tileIndex.GetHashCode());
		}
	}
}
