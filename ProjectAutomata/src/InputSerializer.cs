/*
 * Saves and loads custom key bindings as JSON in a folder under the user's application data.
 * Initialize must run first, because it resolves the folder and file path and creates the folder.
 * Saving writes only the buttons whose current keys differ from the button's own keys, keyed by
 * button name. Loading reads that map back and writes the keys onto matching entries of the given
 * input map, ignoring unknown names; if no file exists, the map is left unchanged.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ProjectAutomata {

public class InputSerializer {

[Serializable]
private class InputEntryModel {
	public Key[] keys;
}

private const string KeybindingsPath = "/RiseOfIndustry/";
private const string KeybindingsFileName = "Keybindings";
private string keybindingsPath;
private string keybindingsFilePath;

public void Initialize() {
	if (keybindingsPath == null) {
		keybindingsPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + KeybindingsPath;
	}
	if (!Directory.Exists(keybindingsPath)) {
		Directory.CreateDirectory(keybindingsPath);
	}
	if (keybindingsFilePath == null) {
		keybindingsFilePath = System.IO.Path.Combine(keybindingsPath, $"{KeybindingsFileName}.json");
	}
}

public void SaveOverridesToDisk(IDictionary<InputButton, InputManager.InputEntry> inputMap) {
	Dictionary<string, InputEntryModel> overridenButtons = new Dictionary<string, InputEntryModel>();
	foreach (KeyValuePair<InputButton, InputManager.InputEntry> pair in inputMap) {
		// SequenceEqual is order-sensitive, so the same keys in a different order still count as
		// an override.
		if (!pair.Key.keys.SequenceEqual(pair.Value.keys)) {
			// Add throws if two buttons share a name.
			overridenButtons.Add(pair.Key.name, new InputEntryModel() {
				keys = pair.Value.keys
			});
		}
	}
	// File.Create truncates, so the file holds only the current overrides, and "{}" when there are
	// none.
	using (FileStream file = File.Create(keybindingsFilePath))
	using (StreamWriter sw = new StreamWriter(file))
	using (var writer = new JsonTextWriter(sw)) {
		var serializer = new JsonSerializer {
			Formatting = Formatting.Indented,
		};
		serializer.Serialize(writer, overridenButtons);
	}
}

public void LoadFromDisk(IDictionary<string, InputButton> buttonNameMap, IDictionary<InputButton, InputManager.InputEntry> inputMap) {
	if (!File.Exists(keybindingsFilePath)) {
		return;
	}
	using (FileStream file = File.OpenRead(keybindingsFilePath))
	using (StreamReader sr = new StreamReader(file))
	using (var reader = new JsonTextReader(sr)) {
		var serializer = new JsonSerializer();
		Dictionary<string, InputEntryModel> overridenInputButtons = serializer.Deserialize<Dictionary<string, InputEntryModel>>(reader);
		foreach (KeyValuePair<string, InputEntryModel> pair in overridenInputButtons) {
			// Get button by name.
			if (buttonNameMap.TryGetValue(pair.Key, out InputButton button)) {
				// Replace the keys in-place in the inputMap.
				inputMap[button].keys = pair.Value.keys;
			}
		}
	}
}
}
}
