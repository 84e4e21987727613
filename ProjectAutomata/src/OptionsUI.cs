/*
 * Base screen that owns the option rows. Subclasses create rows in Bootstrap through Create, Clear
 * returns them, and Rebuild runs Clear, Bootstrap and then SyncLogicToUI. With clearOnDisable,
 * rows are rebuilt on each enable and cleared on each disable. Otherwise they are built once in
 * Awake, and each enable pushes the current UI values to logic. Each row's description is shown on
 * hover or change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
	/// <summary>
	/// This class handles everything about the Options UI. It should be a "dumb" model, that operates over a required
	/// logic interface. The side effects of operations are implemented on the logic classes. 
	/// </summary>
	[LocalizedType]
	public abstract class OptionsUI : MonoBehaviour {
		public enum OptionType {
			Enum,
			Float,
			String,
			Percentage,
			DynamicPercentage,
			Int,
			Action,
			StringArea,
			Keybinding,
			DifficultyEnum,
			Seed
		}
		
		[NonLocalizedField]
		public string optionsType;
		/// <summary>
		/// Instances come from this pool if it is set, else from the global PrefabPool when
		/// useGlobalPool is on and one exists, else from Instantiate and Destroy.
		/// </summary>
		public PrefabPoolInstance pool;
		public bool useGlobalPool;
		public bool clearOnDisable;
		
		[Header("Config")]
		public OptionPrefab[] prefabs;
		
		public Transform optionParent;
		public OptionDescription descriptionController;

		[Serializable]
		public class OptionPrefab {
			public OptionType optionType;
			public OptionUI prefab;
		}
		
		protected List<OptionUI> options = new List<OptionUI>();
		protected Dictionary<OptionUI, OptionDescriptionModel> descriptions = new Dictionary<OptionUI, OptionDescriptionModel>();

		public abstract void Bootstrap();

		protected TResult Create<TResult>(OptionType optionType) where TResult : OptionUI {
			// A prefab whose OptionUI is not a TResult makes this cast throw; a null result stays
			// null.
			return (TResult)Create(optionType);
		}
		
		protected OptionUI Create(OptionType optionType) {
			// The first matching prefab entry wins. When nothing matches, an error is logged and
			// null is returned.
			for (int i = 0; i < prefabs.Length; ++i) {
				var element = prefabs[i];
				if (element.optionType == optionType) {
					GameObject instance;
					if (pool) {
						instance = pool.RequestInstance(element.prefab.gameObject);
					} else if (useGlobalPool && ManagerBehaviour<PrefabPool>.instance) {
						instance = ManagerBehaviour<PrefabPool>.instance.RequestInstance(element.prefab.gameObject);
					} else {
						instance = UnityEngine.Object.Instantiate(element.prefab.gameObject);
					}
					
					// Passing false keeps the prefab's local layout under the new parent.
					instance.transform.SetParent(optionParent, false);
					var option = instance.GetComponent<OptionUI>();
					// Setting master here matters, because hover and change callbacks go through
					// it.
					option.master = this;
					return option;
				}

			}
			Debug.LogError("Unable to instantitate option " + optionType);
			return null;
		}

		protected void RegisterDescription(OptionUI option, OptionDescriptionModel descModel) {
			descriptions.SetSafe(option, descModel);
		}
		
		public virtual void Awake() {
			// With clearOnDisable, the build waits for OnEnable instead.
			if (!clearOnDisable) {
				Rebuild();
			}
			HideDescription();
		}

		[ContextMenu("Rebuild")]
		public void Rebuild() {
			Clear();
			Bootstrap();
			SyncLogicToUI();
		}

		protected virtual void Clear() {
			descriptions.Clear();
			for (int i = 0; i < options.Count; ++i) {
				if (pool) {
					pool.ReturnInstance(options[i].gameObject);
				} else if (useGlobalPool && ManagerBehaviour<PrefabPool>.instance) {
					ManagerBehaviour<PrefabPool>.instance?.ReturnInstance(options[i].gameObject);
				} else {
					Destroy(options[i].gameObject);
				}
			}
			options.Clear();
		}

		protected virtual void OnEnable() {
			// Without clearOnDisable, enabling pushes the rows' current UI values into logic.
			if (clearOnDisable) {
				Rebuild();
			} else {
				SyncUIToLogic();
			}
		}
		
		public virtual void SyncLogicToUI() {
			for (int i = 0; i < options.Count; ++i) {
				var option = options[i];
				// Catching per option means one failing row does not stop the remaining rows from
				// syncing.
				try {
					option.UpdateModelFromLogic();
					option.UpdateUIFromModel();
				} catch (Exception e) {
					Debug.LogError("Error synchronizing logic to ui on option " + option.label.text);
					Debug.LogException(e);
				}
			}
		}
		
		public virtual void SyncUIToLogic() {
			for (int i = 0; i < options.Count; ++i) {
				var option = options[i];
				try {
					option.UpdateModelFromUI();
					option.UpdateLogicFromModel();
				} catch (Exception e) {
					Debug.LogError("Error synchronizing ui to logic on option " + option.label.text);
					Debug.LogException(e);
				}
			}
		}
		
		protected string GetOptionPrefKey(string optionId) {
			var module = CachedManagerBehaviour<GameModuleRepository>.instance.currentModule?.id;
			// For example, module "m1", optionsType "game" and optionId "vsync" give
			// "m1_game_vsync". The result is null when there is no current module id.
			return string.IsNullOrEmpty(module) ? null : $"{module}_{optionsType}_{optionId}";
		}

		public void OnHover(OptionUI option) {
			if (descriptionController != null) {
				// An unregistered option leaves desc null, which clears the shown description.
				descriptions.TryGetValue(option, out OptionDescriptionModel desc);
				descriptionController.ShowDescription(desc);
			}
		}

		public void OnChange(OptionUI option) {
			if (descriptionController != null) {
				descriptions.TryGetValue(option, out OptionDescriptionModel desc);
				descriptionController.ShowDescription(desc);
			}
		}

		public void HideDescription() {
			if (descriptionController != null) {
				descriptionController.ShowDescription(null);
			}
		}
		
		protected virtual void OnDisable() {
			if (clearOnDisable) {
				Clear();
			}
		}
	}
}
