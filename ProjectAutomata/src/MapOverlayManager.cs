/*
 * Registers every IMapOverlay under the active scene's root objects by id and keeps at most one as
 * the current overlay. Update polls the toggle buttons. Pressing a hidden overlay's button shows
 * it and hides the current one, while pressing the shown overlay's button hides it. A locked
 * current overlay blocks all switching. The current id is written to the savegame, and when the
 * world becomes ready every overlay is initialized and the saved one is shown again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
	[SavegameManagerObject]
	public class MapOverlayManager : ManagerBehaviour<MapOverlayManager>, ILateWorldReadyListener, IInputButtonBlockHandler
	{
		private Dictionary<string, IMapOverlay> _overlays = new Dictionary<string, IMapOverlay>();
		private string _currentOverlay;

		[SavegameSerialized]
		private List<string> _savegameVisibleOverlays = new List<string>();

		public Dictionary<string, IMapOverlay>.ValueCollection overlays => _overlays.Values;
		public IMapOverlay currentOverlay => GetOverlay<IMapOverlay>(_currentOverlay);
		
		public void OnLateWorldBecameReady(bool isLoadedFromSavegame)
		{
			// Every overlay is initialized; the one the savegame had visible is shown again.
			foreach (var pair in _overlays)
			{
				var id = pair.Key;
				var overlay = pair.Value;
				overlay.Initialize();

				if (_savegameVisibleOverlays.Contains(id))
				{
					overlay.Show();
					_currentOverlay = id;
				}
			}

			// The list only serves to restore the loaded state, so it is emptied once used.
			_savegameVisibleOverlays.Clear();
		}

		public void ShowOverlay(string id)
		{
			var currentOverlayMapOverlay = GetOverlay<IMapOverlay>(_currentOverlay);
			var targetOverlay = GetOverlay<IMapOverlay>(id);
			// Showing the overlay that is already current is a no-op; so is an empty or null id
			// when nothing is current, since GetOverlay then yields null on both sides.
			if (currentOverlayMapOverlay == targetOverlay)
			{
				return;
			}

			// A locked current overlay cannot be replaced; the call then does nothing and
			// dispatches no event.
			if (_currentOverlay != null && currentOverlayMapOverlay.isLocked)
			{
				return;
			}
			
			currentOverlayMapOverlay?.Hide();
			targetOverlay.Show();
			// IsOverlayVisible compares against this stored id.
			_currentOverlay = targetOverlay.id;
			ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new MapOverlayShowedEvent(id));
		}

		public void HideOverlay()
		{
			var currentOverlayMapOverlay = GetOverlay<IMapOverlay>(_currentOverlay);
			// Cleared before the null check, so the current id is dropped even when it names no
			// registered overlay.
			_currentOverlay = null;
			if (currentOverlayMapOverlay == null)
			{
				return;
			}
			currentOverlayMapOverlay.Hide();
		}

		public bool IsOverlayVisible(string id)
		{
			return _currentOverlay == id;
		}

		public bool IsOverlayVisible(IMapOverlay overlay)
		{
			return _currentOverlay == overlay.id;
		}

		public T GetOverlay<T>(string id) where T: IMapOverlay
		{
			if (string.IsNullOrEmpty(id))
			{
				return default;
			}
			
			_overlays.TryGetValue(id, out var result);
			return (T) result;
		}

		protected override void InitializeSingletonInstance()
		{
			var roots = SceneManager.GetActiveScene().GetRootGameObjects();

			foreach (var root in roots)
			{
				var childOverlays = root.GetComponentsInChildren<IMapOverlay>();
				foreach (var childOverlay in childOverlays)
				{
					// Dictionary.Add throws on a repeated id, so overlay ids must be unique across
					// the scene.
					_overlays.Add(childOverlay.id, childOverlay);
					if (childOverlay.toggleButton)
					{
						InputManager.instance.SetBlockHandler(this, childOverlay.toggleButton);
					}
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			_currentOverlay = "";
			foreach (var overlay in _overlays.Values)
			{
				InputManager.instance.RemoveBlockHandler(this, overlay.toggleButton);
			}
		}
		
		/// <summary>
		/// Returns true (block) for every button except the current overlay's own toggle button
		/// while that overlay is locked.
		/// </summary>
		public bool ShouldBlock(InputButton button)
		{
			if (currentOverlay != null
			    && currentOverlay.toggleButton == button
			    && currentOverlay.isLocked)
			{
				return false;
			}

			return true;
		}

		private void Update()
		{
			if (Utils.IsInputtingTextToUI())
			{
				return;
			}

			// While the current overlay is locked, no toggle button is read at all.
			if (currentOverlay == null || !currentOverlay.isLocked)
			{
				foreach (var pair in _overlays)
				{
					var id = pair.Key;
					var overlay = pair.Value;
					if (overlay.toggleButton && InputManager.GetButtonDown(overlay.toggleButton))
					{
						if (!IsOverlayVisible(id))
						{
							ShowOverlay(id);
						}
						else if (!overlay.isLocked)
						{
							HideOverlay();
						}
					}
				}
			}
		}

		public void OnSavegameSerialize()
		{
			_savegameVisibleOverlays.Clear();
			// Only the current id is saved, so the list holds one entry, which is null when no
			// overlay is shown.
			_savegameVisibleOverlays.Add(_currentOverlay);
		}
	}
}
