/*
 * Lets the player pick a building they own under the cursor. A normal click starts building a copy
 * of it, and while the settings-only button is held, clicks copy its settings onto other buildings
 * of the same prefab. UpdateInput finds the hovered building each frame and _Update acts on it.
 * _Update also highlights the hovered building, or the chosen settings source, by swapping
 * renderer materials, which OnDisable puts back. The settings source outlives the switch to
 * BuildBuildingMode, so OnBuildingBuilt can copy its settings onto each new building and then make
 * that building the next source.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	/// <summary>
	/// Based off Factorio's entity picker.
	/// You hover over a structure in the world, and if you have available, it instantly switches to that building's build mode.
	/// </summary>
	public class BuildEyedropperMode : EditMode
	{
		/// <summary>
		/// Falls back to a scene search when Awake has not yet run on the component.
		/// </summary>
		public static BuildEyedropperMode instance { get { if (_instance == null) { _instance = FindObjectOfType<BuildEyedropperMode>(); } return _instance; } }
		private static BuildEyedropperMode _instance;

		[SerializeField] private LayerMask materialReplaceMask;
		[GameDataObjectProperty(typeof(InputButton))] [SerializeField]	private InputButton eyeDropperSettingsOnlyModeButton;

		[GameDataObjectProperty(typeof(AudioEvent))] 
		public AudioEvent duplicateAudioClip;

		private Building currentlyHoveredBuilding = null;
		/// <summary>
		/// Building whose settings are copied next; OnEnable clears it, but OnDisable keeps it so
		/// the build-mode callback can still read it.
		/// </summary>
		private Building settingsSource = null;

		protected override void Awake()
		{
			base.Awake();
			_instance = this;
		}

		protected override void UpdateInput()
		{
			currentlyHoveredBuilding = ManagerBehaviour<BuildingManager>.instance.GetBuilding(MousePos.tileIndex);
			if(!currentlyHoveredBuilding)
			{
				return;
			}
			// A building that reports through IBuildModeInfo that it cannot be duplicated counts
			// as nothing hovered; a building without that component is allowed.
			IBuildModeInfo o = currentlyHoveredBuilding.GetComponent<IBuildModeInfo>();
			if(o != null && !o.CanBeDuplicated())
			{
				currentlyHoveredBuilding = null;
			}
		}

		protected override object GetGameAction()
		{
			return null;
		}

		protected override void _Update()
		{
			// With nothing usable under the cursor the highlight is removed, except while a
			// settings source is chosen, where it stays on that source.
			if (currentlyHoveredBuilding == null || currentlyHoveredBuilding.buildingOwner != Player.activeActor)
			{
				if (settingsSource == null)
				{
					UndoMaterialChanges();
				}
				return;
			}
			
			if (settingsSource == null)
			{
				VisualsUpdate(currentlyHoveredBuilding.gameObject);
			}
			else
			{
				VisualsUpdate(settingsSource.gameObject);
			}

			if (!Utils.IsPointerOverUI())
			{
				if (InputManager.GetButton(eyeDropperSettingsOnlyModeButton))
				{
					if (currentlyHoveredBuilding.buildingOwner != Player.activeActor)
					{
						return;
					}

					if (Input.GetMouseButtonDown(0))
					{
						// The first click in settings-only mode only picks the source. Later
						// clicks copy onto a different building of the same prefab and move the
						// source to it, so settings can be chained from building to building.
						if (settingsSource == null)
						{
							settingsSource = currentlyHoveredBuilding;
							return;
						}

						if (currentlyHoveredBuilding.prefab == settingsSource.prefab && currentlyHoveredBuilding != settingsSource)
						{
							CopyableSettingsUtil.CopySettings(settingsSource.gameObject, currentlyHoveredBuilding.gameObject);
							settingsSource = currentlyHoveredBuilding;
						}
					}
				}
				else if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
				{
					if (currentlyHoveredBuilding != null)
					{
						Module targetModule = currentlyHoveredBuilding.GetComponent<Module>();
						// A module whose owner already holds maxModuleCount modules cannot be
						// added again, so the click is ignored and this mode stays active.
						if (targetModule && targetModule.moduleOwner.moduleCount >= targetModule.moduleOwner.maxModuleCount)
						{
							return;
						}
						// Set before the build mode starts so OnBuildingBuilt copies these
						// settings onto the first building placed.
						settingsSource = currentlyHoveredBuilding;
						BuildBuildingMode.instance.PrepareAndStart(currentlyHoveredBuilding.prefab, OnBuildingBuilt, targetModule?.moduleOwner.gameObject);
						// The new build mode starts with the source building's facing.
						BuildBuildingMode.instance.rotation = (Direction)Tile.GetDirection(settingsSource.transform.rotation);
						if (duplicateAudioClip)
						{
							SoundManager.instance.PlayOneShot(this.duplicateAudioClip);
						}
						// This mode ends once the build mode has taken over, and OnDisable then
						// restores the swapped materials.
						StopMode();
					}
				}
			}
		}

		public override void OnEnable()
		{
			base.OnEnable();
			settingsSource = null;
			// The cache is created here, so UndoMaterialChanges relies on OnEnable having run
			// first.
			sharedMaterialCache = new Dictionary<MeshRenderer, Material>();

			InputManager.instance.SetBlockHandler(InputManager.defaultBlocker, eyeDropperSettingsOnlyModeButton);
		}

		public override void OnDisable()
		{
			base.OnDisable();
			UndoMaterialChanges();
			InputManager.instance.RemoveBlockHandler(InputManager.defaultBlocker, eyeDropperSettingsOnlyModeButton);
		}

		private void OnBuildingBuilt(Building b)
		{
			if (settingsSource != null)
			{
				CopyableSettingsUtil.CopySettings(settingsSource.gameObject, b.gameObject);
				settingsSource = b;
			}
		}

		#region Hover Visuals

		private Dictionary<MeshRenderer, Material> sharedMaterialCache;
		public Material replaceMaterial;
		private void UndoMaterialChanges()
		{
			foreach (KeyValuePair<MeshRenderer, Material> o in sharedMaterialCache)
			{
				// Renderers destroyed while highlighted compare equal to null and are skipped.
				if(o.Key != null)
					o.Key.sharedMaterial = o.Value;
			}
			sharedMaterialCache.Clear();
		}

		private void VisualsUpdate(GameObject go, bool undo = true)
		{
			if (undo)
			{
				UndoMaterialChanges();
			}

			// For a renderer on layer 8 the mask test below checks bit 1 << 8 = 256.
			MeshRenderer[] rs = go.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer r in rs)
			{
				// Replaces only renderers whose layer is included in the
				// mask. The renderer named "Tilehighlight" keeps its own material.
				if ((materialReplaceMask.value & (1 << r.gameObject.layer)) != 0)
				{
					if(!(r.gameObject.name.Equals("Tilehighlight")))
					{
						// Only the first material seen is stored, so a call with undo false on an
						// object that is already highlighted keeps the real material rather than
						// replaceMaterial.
						if (!sharedMaterialCache.ContainsKey(r))
						{
							sharedMaterialCache.Add(r, r.sharedMaterial);
						}
						r.sharedMaterial = replaceMaterial;
					}
				}
			}
		}
		#endregion
	}
}
