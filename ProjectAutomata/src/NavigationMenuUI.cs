/*
 * Drives a tab-style menu in which each entry has a button visual for the active and inactive
 * state and content objects shown while it is selected. Select switches entries and tells the
 * background manager which index to show. Update runs every frame and hides each entry whose flags
 * rule it out in the current context: in game, main menu, tutorial, scenario editor or demo.
 */
using System;
using ProjectAutomata;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using SVGImporter;
using TMPro;

namespace ProjectAutomata {
	public class NavigationMenuUI : MonoBehaviour {

		[SerializeField]
		private MainMenuBackgroundManager _mainMenuBackgroundManager;

		/// <summary>
		/// -1 means no entry is selected when the menu is enabled.
		/// </summary>
		public int selectedOnEnable = -1;

		private int _currentlySelected = -1;

		public MenuEntry[] menu;

		public int currentlySelected => _currentlySelected;

		[Serializable]
		public class MenuEntry {
			public GameObject inactive;

			public GameObject active;

			public GameObject[] content;

			public bool onlyInMainMenu;

			public bool onlyInGame;

			public bool disableInTutorial;

			public bool disableInScenarioEditor;

			public bool disableInDemo;

			private bool _isActive;

			public bool isActive {
				get {
					return _isActive;
				}
				set {
					foreach (GameObject gameObject in content) {
						// Content with an IDisableController is toggled through it instead of
						// being activated or deactivated.
						IDisableController component = gameObject.GetComponent<IDisableController>();
						if (component != null) {
							component.SetEnabled(value);
						}
						else {
							gameObject.SetActive(value);
						}
					}
					if (active != null) {
						active.SetActive(value);
					}
					if (inactive != null) {
						inactive.SetActive(!value);
					}
					_isActive = value;
				}
			}
		}

		private bool IsIngame() {
			// With no main menu present, the code counts as being in game.
			return MainMenu.instance == null || MainMenu.instance.isIngame;
		}

		private bool IsInTutorial() {
			return (bool) TutorialManager.instance && TutorialManager.instance.isTutorialActive;
		}

		private bool IsInScenarioEditor() {
			return ScenarioManager.instance && ScenarioManager.instance.isEditing;
		}

		private bool IsInDemo() {
			return GameVersion.Get()
				.demo;
		}

		public void Update() {
			for (int i = 0; i < menu.Length; i++) {
				MenuEntry menuEntry = menu[i];
				if (CheckDisabled(i)) {
					if (menuEntry.inactive != null) {
						menuEntry.inactive.SetActive(false);
					}
					if (menuEntry.active != null) {
						menuEntry.active.SetActive(false);
					}
					foreach (GameObject gameObject in menuEntry.content) {
						gameObject.SetActive(false);
					}
				}
			}
		}

		private bool CheckDisabled(int i) {
			MenuEntry menuEntry = menu[i];
			// Any failed condition disables the entry; for example, an onlyInMainMenu entry while
			// in game returns true here.
			if ((!menuEntry.onlyInGame || IsIngame())
			    && (!menuEntry.onlyInMainMenu || !IsIngame())
			    && (!menuEntry.disableInTutorial || !IsInTutorial())
			    && (!menuEntry.disableInScenarioEditor || !IsInScenarioEditor())) {
				return menuEntry.disableInDemo && IsInDemo();
			}
			return true;
		}

		public void OnEnable() {
			DeselectAll();
			if (selectedOnEnable != -1 && !CheckDisabled(selectedOnEnable)) {
				Select(selectedOnEnable);
			}
		}

		public void DeselectAll() {
			for (int i = 0; i < menu.Length; i++) {
				menu[i].isActive = false;
			}

			// Clearing isActive turns the inactive visuals back on, so Update runs at once to hide
			// them again for disabled entries.
			Update();
		}

		public void Select(int index) {
			if (_currentlySelected != -1) {
				menu[_currentlySelected].isActive = false;
			}

			menu[index].isActive = true;
			_currentlySelected = index;

			if (_mainMenuBackgroundManager) _mainMenuBackgroundManager.SetActive(index);
		}
	}
}
