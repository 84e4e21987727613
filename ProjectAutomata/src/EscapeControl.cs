/*
 * Routes Escape presses through registered handlers in descending priority until one returns true,
 * and shows the main menu when none does. Its own handler, registered at very high priority,
 * closes the main menu's save dialog or else hides the menu. Unregistration is queued and applied
 * at the start of the next Update, so a handler can unregister while the list is being iterated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class EscapeControl : ManagerBehaviour<EscapeControl> {
		public const int PRIORITY_VERY_LOW = 100;
		public const int PRIORITY_LOW = 200;
		public const int PRIORITY_NORMAL = 300;
		public const int PRIORITY_HIGH = 400;
		public const int PRIORITY_VERY_HIGH = 500;
		public const int PRIORITY_MAX = Int32.MaxValue;

		public delegate bool EscapeHandler();

		private readonly List<Handler> _handlers = new List<Handler>();
		private readonly Stack<EscapeHandler> _toUnRegister = new Stack<EscapeHandler>();

		private void Awake() {
			RegisterHandler(EscapeMainMenu, PRIORITY_VERY_HIGH);
		}

		private bool EscapeMainMenu() {
			if (CachedManagerBehaviour<MainMenu>.instance && CachedManagerBehaviour<MainMenu>.instance.isShown) {
				if (CachedManagerBehaviour<MainMenu>.instance.saveGameDialog.activeSelf) {
					CachedManagerBehaviour<MainMenu>.instance.saveGameDialog.SetActive(false);
				} else {
					CachedManagerBehaviour<MainMenu>.instance.Hide();
				}

				return true;
			}

			return false;
		}

		public void RegisterHandler(EscapeHandler handler, int order) {
			_handlers.Add(new Handler(handler, order));
			// Sorting after every add keeps higher orders first, e.g. 500 before 300; List.Sort is
			// not stable, so equal orders have no fixed sequence.
			_handlers.Sort((x, y) => y.order - x.order);
		}

		public void UnRegisterHandler(EscapeHandler handler) {
			_toUnRegister.Push(handler);
		}

		public void Update() {
			while (_toUnRegister.Count > 0) {
				var handler = _toUnRegister.Pop();
				// Removes every registration of that delegate, duplicates included.
				_handlers.RemoveAll(h => h.callback == handler);
			}

			// While input is locked Escape is ignored, but queued removals above still run.
			if (InputManager.IsInputLocked)
				return;

			if (Input.GetKeyDown(KeyCode.Escape) && !Utils.IsInputtingTextToUI()) {
				foreach (var h in _handlers) {
					// The first handler returning true consumes the press.
					if (h.callback()) {
						return;
					}
				}

				//Nothing was hit
				if (CachedManagerBehaviour<MainMenu>.instance) {
					CachedManagerBehaviour<MainMenu>.instance.Show();
				}
			}
		}

		private struct Handler {
			public readonly EscapeHandler callback;
			public readonly int order;

			public Handler(EscapeHandler callback, int order) {
				this.callback = callback;
				this.order = order;
			}
		}
	}
}
