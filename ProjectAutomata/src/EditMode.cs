/*
 * Serves as the base for edit modes that are mutually exclusive. Each instance adds itself to a
 * static list in Awake and removes itself in OnDestroy. StartMode stops every other enabled mode
 * before enabling this one, and Unity's OnEnable then sets the custom cursor and locks the grid
 * overlay on; OnDisable reverses both. Update skips frames while input is locked or the pointer is
 * over UI, stops the mode on right-click outside tutorials, and otherwise calls UpdateInput and
 * then _Update. A registered Escape handler also stops the mode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public abstract class EditMode : MonoBehaviour, IWorldReadyListener
    {
	    public bool requiresTerraforming;

		public Texture2D customCursor;
		
		public event System.Action<EditMode> modeEnabled, modeDisabled;

		private static List<EditMode> _editModes = new List<EditMode>();

		/// <summary>
		/// Creates a new read-only wrapper around the live list on each access.
		/// </summary>
		public static ReadOnlyList<EditMode> editModes { get { return new ReadOnlyList<EditMode>(_editModes); } }

		/// <summary>
		/// When set, StartMode does nothing.
		/// </summary>
		public bool disallowed;
		/// <summary>
		/// Stops all edit modes and returns if there was an edit mode that was running
		/// </summary>
		public static bool StopEditModes(EditMode except = null)
		{
			bool res = false;
			foreach(var eMode in _editModes)
            {
				if (except == eMode) continue;
                if (eMode.enabled)
                {
					eMode.StopMode();
					res = true;
				}
            }
			return res;
        }
		public static bool IsAnyEditModeCurrentlyActive(EditMode except = null)
		{
			foreach (var eMode in _editModes)
			{
				if (eMode != except && eMode.enabled)
				{
					return true;
				}
			}
			return false;
		}
		#region Unity Lifecycle

		public virtual void Start()
		{
			// Registers an Escape handler with priority 400. It returns true, marking the key as
			// handled, only when this mode was running and has now been stopped.
			ManagerBehaviour<EscapeControl>.instance.RegisterHandler((() =>
			{
				if (enabled)
				{
					StopMode();
					return true;
				}
				
				return false;
			}), 400);

		}

		public virtual void OnEnable()
		{
			if (!Utils.IsNull(customCursor))
			{
				UnityCursor.SetCursor(customCursor, new Vector2(0, 0), CursorMode.Auto);
			}
			
			// Saves the current overlay id so OnDisable can restore it. The grid overlay is then
			// shown and locked for as long as the mode stays enabled.
			_lastOverlayMode = ManagerBehaviour<MapOverlayManager>.instance.currentOverlay?.id;
			var worldGrid = ManagerBehaviour<MapOverlayManager>.instance.GetOverlay<WorldGrid>("grid");
			if (worldGrid)
			{
				ManagerBehaviour<MapOverlayManager>.instance.ShowOverlay(worldGrid.id);
				worldGrid.SetLocked(true);
			}
			modeEnabled?.Invoke(this);
		}

		private string _lastOverlayMode;

		public virtual void OnDisable()
		{
			var worldGrid = ManagerBehaviour<MapOverlayManager>.instance.GetOverlay<WorldGrid>("grid");
			// Restores the saved overlay only if the grid is still the current overlay. A null or
			// empty saved id hides the overlay instead.
			if (ManagerBehaviour<MapOverlayManager>.instance.currentOverlay?.id == worldGrid.id)
			{
				worldGrid.SetLocked(false);
				if (string.IsNullOrEmpty(_lastOverlayMode))
				{
					ManagerBehaviour<MapOverlayManager>.instance.HideOverlay();
				}
				else
				{
					ManagerBehaviour<MapOverlayManager>.instance.ShowOverlay(_lastOverlayMode);
				}
			}
			
			if (!Utils.IsNull(customCursor))
			{
				UnityCursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			}
			
			modeDisabled?.Invoke(this);
		}

		public virtual void StartMode()
		{
			if (disallowed) return;
			// Starting a mode that is already running stops it first, so OnDisable and OnEnable
			// both run again.
			if (enabled)
			{
				StopMode();
			}

			if (IsAnyEditModeCurrentlyActive(this))
			{
				StopEditModes(this);
			}
			enabled = true;
			
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new EditModeStartEvent(this));
		}

		public virtual void StopMode()
		{
			enabled = false;
		}

		public virtual void OnDestroy()
		{
			_editModes.Remove(this);
		}

		#endregion

		public virtual void Update()
		{
			// Returning here also skips _Update. Subclasses that must keep running over UI
			// override updateIfPointerOverUI.
			if (InputManager.IsInputLocked || (!updateIfPointerOverUI && Utils.IsPointerOverUI()))
			{
				return;
			}

			var tutorialActive = ManagerBehaviour<TutorialManager>.instance.isTutorialActive;

			// Right-click cancels the mode unless a tutorial is active.
			if (!tutorialActive && Input.GetMouseButtonDown(1))
			{
				StopMode();
				return;
			}
			
			// UpdateInput runs before _Update, so _Update sees this frame's input state.
			UpdateInput();
			_Update();
		}

		public void StopModeIfRunning()
		{
			if (enabled)
			{
				StopMode();
			}
		}

		protected virtual void Awake()
		{
			_editModes.Add(this);
		}

		protected virtual bool updateIfPointerOverUI => false;

		protected abstract void UpdateInput();
		protected abstract void _Update();

		protected virtual object GetGameAction()
		{
			return null;
		}

		protected void UpdateTooltip(string text)
		{
			SimpleTooltip.OpenTooltip(
				text.ToUpper(), ManagerBehaviour<RectTransformMouseTrack>.instance.transform, Vector3.zero, false);
		}

		public virtual void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			// If the mode requires terraforming and the difficulty turns terraforming off, the
			// component is destroyed once the world is ready.
			if (!requiresTerraforming || ManagerBehaviour<GameParametersManager>.instance.difficulty.terraforming) return;

			Destroy(this);
		}
	}
	
	/// <summary>
	/// Payload of the event StartMode dispatches after enabling a mode.
	/// </summary>
	public struct EditModeStartEvent
	{
		public readonly EditMode editMode;

		public EditModeStartEvent(EditMode editMode)
		{
			this.editMode = editMode;
		}
	}
}
