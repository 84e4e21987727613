/*
 * Builds the key-binding screen with one option per categorized, non-debug InputButton, grouped
 * under category views and ordered by uiOrder. It acts as the keybinder for its own options and
 * wraps an inner Keybinder, so each captured key is checked for conflicts before it reaches the
 * option. Edits stay in the options until Apply, after confirmation, writes them to InputManager
 * and saves them to disk. Disabling the screen reloads from InputManager, which discards unapplied
 * edits. SetDefault resets all keys, refreshes the rows and saves.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
	public class KeybindingsOptionsUI : OptionsUI, IKeybinder {
		public KeyBindingCategoryView categoryPrefab;
		public Transform categoriesParent;
		[NonLocalizedField]
		public KeybindingsLocalizations localizations;
		public GeneralLocalizations generalLocalizations;
		public EasyDialog easyDialog;
		public Keybinder keybinder = new Keybinder();
		public GameObject keyBindingPopup;
		private List<KeyBindingCategoryView> categories = new List<KeyBindingCategoryView>();
		private System.Action<Key> onBindAction;

		private IEnumerable<InputButton> GetButtons() {
			return FilterButtons(GameData.instance.GetAssets<InputButton>(null));
		}

		private IEnumerable<InputButton> FilterButtons(IEnumerable<InputButton> buttons) {
			return buttons.Where(b => b.category && !b.debugButton);
		}

		protected override void OnDisable() {
			// Reloading before the base disable runs drops rebinds that were not applied.
			SyncLogicToUI();
			base.OnDisable();
		}

		public override void Awake() {
			base.Awake();
			// The key-binding popup is shown exactly while the inner keybinder is listening.
			keybinder.OnStartListeningEvent += OnStartListening;
			keybinder.OnStopListeningEvent += OnEndListening;
		}

		protected override void Clear() {
			base.Clear();
			foreach (var kcv in categories) {
				// Category views are returned the same way they were obtained: to the local pool,
				// to the global pool, or destroyed.
				if (pool) {
					pool.ReturnInstance(kcv.gameObject, categoryPrefab.gameObject);
				} else if (useGlobalPool && ManagerBehaviour<PrefabPool>.instance) {
					ManagerBehaviour<PrefabPool>.instance.ReturnInstance(kcv.gameObject, categoryPrefab.gameObject);
				} else {
					Destroy(kcv.gameObject);
				}
					
			}
			categories.Clear();
		}

		public override void Bootstrap() {
			Dictionary<ButtonCategory, List<KeybindingOptionUI>> byCategory =
				new Dictionary<ButtonCategory, List<KeybindingOptionUI>>();
			foreach (var button in GetButtons()) {
				var option = Create<KeybindingOptionUI>(OptionType.Keybinding);
				// Only views created earlier in this loop are searched, because Clear has already
				// emptied the list.
				var category = categories.FirstOrDefault(c => c.category == button.category);
				
				if (category == null) {
					GameObject view;
					if (pool) {
						view = pool.RequestInstance(categoryPrefab.gameObject);
					} else if (useGlobalPool && ManagerBehaviour<PrefabPool>.instance) {
						view = ManagerBehaviour<PrefabPool>.instance.RequestInstance(categoryPrefab.gameObject);
					} else {
						view = UnityEngine.Object.Instantiate(categoryPrefab.gameObject);
					}

					category = view.GetComponent<KeyBindingCategoryView>();
					
					category.transform.SetParent(categoriesParent, false);
					category.category = button.category;
					category.name.text = button.category.categoryName;
					category.gameObject.SetActive(true);

					categories.Add(category);
				}
				option.keybinder = this;
				// The getter builds a fresh two-slot array on every call, so edits made in an
				// option never reach InputManager directly.
				option.Initialize(() => {
					return new[] {InputManager.instance.GetKey(button, 0), InputManager.instance.GetKey(button, 1)};
				}, keys => {
					SetKeys(button, (Key[]) keys);
				}, button.displayName);
				option.inputButton = button;
				// The option is placed under its category view rather than under optionParent.
				option.transform.SetParent(category.transform);
				options.Add(option);
				byCategory.GetSafe(button.category).Add(option);
				descriptions.Add(option, new KeybindingOptionDescriptionModel(button.displayName, button.description));
			}

			// List.Sort uses KeyBindingCategoryView.CompareTo, so views are laid out by category
			// uiOrder.
			categories.Sort();
			
			for (int i = 0; i < categories.Count; ++i) {
				categories[i].transform.SetSiblingIndex(i);
			}

			foreach (var p in byCategory) {
				var i = 0;
				// Order by UI order and set sibling index
				foreach (var o in p.Value.OrderBy(o => o.inputButton.uiOrder)) {
					// Indices start at 1, which keeps each option after the category view's first
					// child.
					o.transform.SetSiblingIndex(i + 1);
					++i;
				}
			}
		}

		private void SetKeys(InputButton button, Key[] heys) {
			// Empty slots (keyCode 0) are dropped, so [A, None] stores only A.
			InputManager.instance.SetKeys(button, heys.Where(ke => (uint)ke.keyCode != 0));
		}

		public void Apply() {
			easyDialog.Open(localizations.keybindingAppyTitle, localizations.keybindingAppyMessage,
				localizations.keybindingAppyOption, generalLocalizations.ui.cancel, () => {
					// Writing UI to logic also saves to disk; the following reload then redraws
					// every row in its matching colors.
					SyncUIToLogic();
					SyncLogicToUI();
				});
		}

		public void SetDefault() {
			easyDialog.Open(localizations.resetToDefaultTitle, localizations.resetToDefaultMessage,
				localizations.resetToDefaultOption, generalLocalizations.ui.cancel, () => {
					// Defaults are loaded into InputManager first, then shown, then saved.
					InputManager.instance.SetDefaultKeys();
					SyncLogicToUI();
					InputManager.instance.SaveOverridesToDisk();
				});
		}

		private void Update() {
			// The inner keybinder only polls through this Update, so key capture runs only while
			// this component is active.
			keybinder.Update();
		}

		void OnStartListening() {
			keyBindingPopup.SetActive(true);
		}

		void OnEndListening() {
			keyBindingPopup.SetActive(false);
		}

		public override void SyncUIToLogic() {
			base.SyncUIToLogic();
			InputManager.instance.SaveOverridesToDisk();
		}

		void OnBind(Key key, InputButton button) {
			// Finds other categorized, non-debug buttons already using the key, excluding the
			// button being bound. The dialog names only the first of them. Confirming binds
			// anyway, and cancelling binds nothing.
			var same = FilterButtons(InputManager.instance.IsAssigned(key).Where(k => !k.debugButton)).ToList();
			same.Remove(button);
			if (same.Count > 0) {
				easyDialog.Open(localizations.duplicateKeyTitle,
					string.Format(localizations.duplicateKeyMessage, $"<b>{same.First().displayName}</b>"),
					localizations.duplicateKeyOption, generalLocalizations.ui.cancel, () => { onBindAction?.Invoke(key); });
			} else {
				onBindAction?.Invoke(key);
			}
		}

		public void StartBinding(System.Action<Key> onBind, InputButton button = null) {
			// Only one pending callback is kept, and each new StartBinding replaces it.
			onBindAction = onBind;
			keybinder.StartBinding(k => OnBind(k, button), button);
		}

		public bool IsListening() => keybinder.IsListening();
		
		public void Cancel() {
			keybinder.Cancel();
		}

		public class KeybindingOptionDescriptionModel : OptionDescriptionModel {
			public KeybindingOptionDescriptionModel(string headline, string description) : base(headline, description) {}
		}
	}
}
