/*
 * Captures the next key or key combination for rebinding. StartBinding locks game input, stores
 * the callback and registers an Escape handler. While listening, Update polls every KeyCode each
 * frame. Cancel unlocks input, drops the callback, raises the stop event and unregisters the
 * handler.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
	public class Keybinder : IKeybinder {
		public event Action OnStartListeningEvent;
		public event Action OnStopListeningEvent;
		
		private bool isListening;
		
		private Action<Key> onBind;

		public void StartBinding(Action<Key> onBind, InputButton button = null) {
			isListening = true;
			InputManager.instance.LockInput();
			this.onBind = onBind;
			OnStartListeningEvent?.Invoke();
			ManagerBehaviour<EscapeControl>.instance?.RegisterHandler(OnEscape, 501);
		}

		private bool OnEscape() {
			Cancel();
			return true;
		}

		public void Update() {
			if (isListening) {
				// KeyCode's default value is None, so each of these queries yields None when no
				// key matches.
				var code = (KeyCode) Enum.GetValues(typeof(KeyCode))
					.Cast<KeyCode>()
					.FirstOrDefault(c => Input.GetKeyDown(c));
				var secondary = (KeyCode) Enum.GetValues(typeof(KeyCode))
					.Cast<KeyCode>()
					.FirstOrDefault(c => code != c && Input.GetKey(c));
				var onUp = (KeyCode) Enum.GetValues(typeof(KeyCode))
					.Cast<KeyCode>()
					.FirstOrDefault(c => Input.GetKeyUp(c));

				// Holding Escape cancels. Cancel clears onBind, so the combination check below
				// then invokes nothing.
				if (secondary == KeyCode.Escape) {
					OnEscape();
				}
				
				// A held key plus a newly pressed one binds as a combination: holding LeftShift
				// and pressing S gives S with modifier LeftShift. Otherwise a single key binds
				// when it is released.
				if (IsValidKeyCode(secondary) && IsValidKeyCode(code)) {
					if (onBind != null) {
						var key = default(Key);
						key.keyCode = code;
						key.modifier.keyCode = secondary;
						onBind.Invoke(key);
					}
					Cancel();
				} else if (IsValidKeyCode(onUp)) {
					if (onBind != null) {
						var key = default(Key);
						key.keyCode = onUp;
						onBind.Invoke(key);
					}
					Cancel();
				}
			}
		}

		/// <summary>
		/// Neither "no key" nor the left mouse button can ever bind.
		/// </summary>
		private bool IsValidKeyCode(KeyCode code) => code != KeyCode.None && code != KeyCode.Mouse0;

		public bool IsListening() => isListening;

		public void Cancel() {
			// Returning early makes repeated calls harmless and keeps the unlock paired with a
			// single lock.
			if (!isListening) return;
			InputManager.instance.UnlockInput();
			isListening = false;
			onBind = null;
			OnStopListeningEvent?.Invoke();
			ManagerBehaviour<EscapeControl>.instance?.UnRegisterHandler(OnEscape);
		}
	}
}
