/*
 * Highlights a GameObject for demolition by swapping each child renderer, inactive ones included,
 * to the demolish material. It keeps the replaced materials so they can be restored later.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class StandardDemolishableRenderer : MonoBehaviour, IDemolishableRenderer
	{
		Dictionary<Renderer, Material> _materialBackup = new Dictionary<Renderer, Material>();

		public void OnEnableHighlight()
		{
			var demolishMaterial = DemolishBuildMode.instance.demolishMaterial;
			var renderers = ListPool<Renderer>.Get();
			gameObject.GetComponentsInChildren(true, renderers);
			foreach (var r in renderers)
			{
				// Skipping renderers that already show the demolish material stops a repeated
				// enable from recording that material as an original.
				if (!ReferenceEquals(r.sharedMaterial, demolishMaterial))
				{
					_materialBackup[r] = r.sharedMaterial;
					r.sharedMaterial = demolishMaterial;
				}
			}

			ListPool<Renderer>.Return(renderers);
		}

		public void OnDisableHighlight()
		{
			var renderers = ListPool<Renderer>.Get();
			gameObject.GetComponentsInChildren(true, renderers);
			foreach (var r in renderers)
			{
				if (_materialBackup.TryGetValue(r, out var orgMaterial))
				{
					r.sharedMaterial = orgMaterial;
				}
			}

			ListPool<Renderer>.Return(renderers);
			// Clearing after the restore lets the next highlight record fresh originals.
			_materialBackup.Clear();
		}

		public void UpdateHighlightRenderer()
		{
			// Does nothing.
		}
	}
}
