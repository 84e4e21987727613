/*
 * Temporarily swaps the materials or colors on every MeshRenderer under a GameObject and remembers
 * what was there so it can be put back. Original materials and colors are kept per renderer in two
 * caches, filled on the first replacement and reused after that. RestoreMaterial undoes material
 * swaps for one hierarchy. RestoreAll undoes both kinds for every cached renderer, returns the
 * cached lists to ListPool and empties the caches.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace ProjectAutomata
{

	public class ReplaceMaterialHelper
	{
		// Saves orginal materials
		private readonly Dictionary<MeshRenderer, List<Material>>  _materialCache	= new Dictionary<MeshRenderer, List<Material>>();
		/// <summary>
		/// For each renderer, the color of each material slot before its first ReplaceColor,
		/// indexed like sharedMaterials.
		/// </summary>
		private readonly Dictionary<MeshRenderer, List<Color>>     _colorCache		= new Dictionary<MeshRenderer, List<Color>>();

		/// <summary>
		///     Replaces materials on the given GameObject and its children
		/// </summary>
		public void ReplaceMaterial(GameObject gameObject, Material material)
		{
			if (!gameObject)
				return;

			var renderers = ListPool<MeshRenderer>.Get();
			gameObject.GetComponentsInChildren(renderers);

			foreach (var r in renderers)
			{
				// Only the first call caches originals; later replacements leave the cached list
				// alone, so restoring brings back the very first materials.
				if (!_materialCache.TryGetValue(r, out var mats))
				{
					mats = ListPool<Material>.Get();
					r.GetSharedMaterials(mats);
				}

				_materialCache[r] = mats;

				// sharedMaterials returns an array copy, so the slots are set on it and then
				// assigned back.
				var matArr = r.sharedMaterials;
				for(int i = 0; i < matArr.Length; i++)
					matArr[i] = material;
				
				r.sharedMaterials = matArr;
			}

			ListPool<MeshRenderer>.Return(renderers);
		}

		/// <summary>
		///     Replaces color of the material on the given GameObject and its children
		/// </summary>
		public void ReplaceColor(GameObject gameObject, Color newColor)
		{
			if (!gameObject)
				return;

			var renderers = ListPool<MeshRenderer>.Get();
			gameObject.GetComponentsInChildren(renderers);

			foreach (var r in renderers)
			{
				if (!_colorCache.TryGetValue(r, out var colors))
				{
					colors = ListPool<Color>.Get();
				}

				_colorCache[r] = colors;

				var mats = r.sharedMaterials;
				for(int i = 0; i < mats.Length; i++)
				{
					// Colors are recorded only for slots not seen yet, so repeated calls keep the
					// earliest color. Two slots give a list of two colors on the first call and no
					// additions later.
					if (colors.Count < (i + 1))
					{
						colors.Add(mats[i].color);
					}
					// The color is set on the shared material itself, so every renderer using that
					// material shows the change.
					mats[i].color = newColor;
				}

				r.sharedMaterials = mats;
			}
			
			ListPool<MeshRenderer>.Return(renderers);
		}

		public void RestoreMaterial(GameObject gameObject)
		{
			if (!gameObject)
				return;

			var renderers = ListPool<MeshRenderer>.Get();
			
			gameObject.GetComponentsInChildren(renderers);
			
			foreach (var r in renderers)
			{
				// Every renderer in the hierarchy is looked up in the material cache, so each one
				// is expected to have gone through ReplaceMaterial.
				RestoreForRenderer(r);
				ListPool<Material>.Return(_materialCache[r]);
				_materialCache.Remove(r);
			}
			
			ListPool<MeshRenderer>.Return(renderers);
		}

		private void RestoreForRenderer(MeshRenderer renderer)
		{
			var mats = renderer.sharedMaterials;
			var orginalMaterial = _materialCache[renderer];
			for (int i = 0; i < mats.Length; i++)
			{
				// Slots are copied by index, relying on the cached list having one material for
				// each current slot.
				mats[i] = orginalMaterial[i];
			}
			renderer.sharedMaterials = mats;
		}

		public void RestoreAll()
		{
			foreach (var val in _materialCache)
			{
				var renderer = val.Key;
				RestoreForRenderer(renderer);
				ListPool<Material>.Return(_materialCache[renderer]);
			}

			// Colors are written onto the materials now in each slot, after the pass above has
			// restored the original materials.
			foreach (var val in _colorCache)
			{
				var renderer = val.Key;
				var mats = renderer.sharedMaterials;
				for (int i = 0; i < mats.Length; i++)
				{
					mats[i].color = val.Value[i];
				}
				ListPool<Color>.Return(_colorCache[renderer]);
			}
			
			// The caches are cleared only after both loops, because removing entries while
			// iterating a Dictionary throws.
			_materialCache.Clear();
			_colorCache.Clear();
		}
	}
}
