// The pause menu's save dialog (on the menu's root, kept in a game): its name field (SavegameInputFieldUI), which a
// game shows (the dialog's own navigation, with one entry that only a game shows) and which starts with the world's
// name; Enter saves the game under the name typed (the savegame list's CreateSavegame, called by the field's invoker
// with the field's text). Its list of the savegames (a first click on a row picks it, a second loads it; a row's delete
// button), its delete-all button and, in a game, its load button. The UI's event system, which selects the field, is on
// the menu's root too. On the HUD of the scene "game": the world's name (WorldNameInput), which the player types and
// the save dialog's field starts with.
using ProjectAutomata;
using TMPro;
using UI;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host {
  public static partial class HostScenes {
    private static void SaveNameField(MainMenu menu) {
      Add<EventSystem>(Child("EventSystem", menu.transform, true));
      NavigationMenuUI shown = Add<NavigationMenuUI>(Child("Name", menu.saveGameDialog.transform, true));
      GameObject field = Child("Field", shown.transform, false), inGame = Child("InGame", shown.transform, false);
      shown.selectedOnEnable = 0;
      shown.menu = new[] { new NavigationMenuUI.MenuEntry { content = new[] { field, inGame }, onlyInGame = true } };
      SavegameInputFieldUI ui = Add<SavegameInputFieldUI>(field);
      SerializedData.Set(ui, "_inputField", Add<TMP_InputField>(field));
      DataBindingInvoker save = Add<DataBindingInvoker>(field);
      save.targetBinding = HostPanels.Bind<SavegameUI>(menu.saveGameDialog);
      save.targetMethod = SerializableMethodInfo.Get(typeof(SavegameUI).GetMethod("CreateSavegame"));
      save.argumentLeaves = new[] {
        new DataBindingInvoker.ArgumentLeaf {
          binding = HostPanels.Bind<TMP_InputField>(field), fieldProperty = SerializableFieldPropertyInfo.Get(typeof(TMP_InputField).GetProperty("text")),
          parameterName = "name", parameterType = SerializableType.Get(typeof(string))
        }
      };
      var enter = new SavegameInputFieldUI.TriggerSaveEvent();
      enter.AddListener(save.Invoke);
      SerializedData.Set(ui, "triggerSave", enter);
      SavegameList(menu.savegameUi, save.targetBinding, inGame.transform);
    }

    /// <summary>
    /// The dialog's savegames, a row each: a first click picks one, a second loads it; a row's delete button deletes it.
    /// Delete all asks, then deletes every save; in a game, Load (shown once a save is picked) asks, then loads it.
    /// </summary>
    private static void SavegameList(SavegameUI dialog, DataBinding binding, Transform inGame) {
      GameObject row = HostPanels.List(dialog.transform, "Savegames", binding, "savegames");
      var entry = row.GetComponent<DataBindingListElement>();
      HostPanels.Click(row, binding, "SetSavegameEntryAndLoadGameWhenAlreadySet", entry);
      HostPanels.ClickChild(row.transform, "Delete", binding, "DeleteSavegame", entry);
      HostPanels.AddButton(dialog.transform, "DeleteAll", dialog.PurgeSavegames);
      HostPanels.Shown<SavegameUI>(binding, "hasSelected", HostPanels.AddButton(inGame, "Load", dialog.InGameLoadSavegame).gameObject);
    }

    /// <summary>The world's name field on the HUD: it shows the name once the world is ready; the end of an edit names the world.</summary>
    private static void WorldNameField(Transform hud) {
      GameObject field = Child("WorldName", hud, true);
      WorldNameInput input = Add<WorldNameInput>(field);
      UnityEditor.Events.UnityEventTools.AddPersistentListener(Add<TMP_InputField>(field).onEndEdit, input.OnEndEditString);
    }
  }
}
