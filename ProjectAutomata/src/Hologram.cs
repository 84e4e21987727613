/*
 * While enabled, shows the object and its children as a hologram. OnEnable swaps every child
 * renderer's materials for hologramMaterial and stops live particle systems, recording both.
 * OnDisable puts the saved material arrays back, restarts the stopped systems, and then clears
 * both records.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class Hologram : MonoBehaviour
	{
		public Material hologramMaterial;
		private MeshFilter hologram;
		private Dictionary<Renderer, Material[]> oldMaterials = new Dictionary<Renderer, Material[]>();
		private List<ParticleSystem> particleSystems = new List<ParticleSystem>();
		private List<MeshRenderer> allDisabledRenderers = new List<MeshRenderer>();

		private void Awake()
		{
			// Falls back to a Resources asset when no material is assigned in the inspector.
			if (hologramMaterial == null)
			{
				hologramMaterial = Resources.Load("Visual/Objects/HologramMaterial") as Material;
			}
		}

		private void OnEnable()
		{
			var renderers = GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; i++)
			{
				// Add throws if a renderer is already recorded; OnDisable clears the map, so
				// alternating enable and disable leaves it empty at each OnEnable.
				oldMaterials.Add(renderers[i], renderers[i].materials);

				var replaceHologram = new Material[renderers[i].materials.Length];
				for (int j = 0; j < renderers[i].materials.Length; j++)
				{
					// One hologram slot per original material keeps the renderer's material count
					// unchanged.
					replaceHologram[j] = hologramMaterial;
				}

				renderers[i].materials = replaceHologram;
			}

			var particleSys = GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < particleSys.Length; i++)
			{
				// Only systems that are still alive are stopped and recorded, so OnDisable
				// restarts only those. Stop(false) leaves child systems alone, since they appear
				// separately in the array.
				if (particleSys[i].IsAlive(false))
				{
					particleSys[i].Stop(false);
					particleSystems.Add(particleSys[i]);
				}
			}
		}

		private void OnDisable()
		{
			for (int i = 0; i < allDisabledRenderers.Count; i++)
			{
				allDisabledRenderers[i].enabled = true;
			}

			allDisabledRenderers.Clear();

			if(hologram != null)
			{
				Destroy(hologram);	
			}

			hologram = null;

			foreach (var pair in oldMaterials)
			{
				pair.Key.materials = pair.Value;
			}

			oldMaterials.Clear();

			for (int i = 0; i < particleSystems.Count; i++)
			{
				particleSystems[i].Play(false);
			}

			particleSystems.Clear();
		}
	}
}
