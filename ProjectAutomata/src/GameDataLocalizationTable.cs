/*
 * Localizes every asset in the editor GameData instance by asking the base table for a localizer
 * per asset, and skips assets that have none. Nothing is exported, because GetExportedEntries
 * returns an empty list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class GameDataLocalizationTable : LocalizationTable {
	protected override void DoLocalize() {
		foreach (Object asset in GameData.editorInstance.assets) {
			ILocalizer localizer = GetLocalizerFor(asset);
			localizer?.Localize(asset, string.Empty);
		}
	}
	
	protected override void AddLocalizers(List<ILocalizer> localizers) {
		localizers.Add(new UnityObjectLocalizer());
		localizers.Add(new DelegatingLocalizer());
		localizers.Add(new ResourceNodeLocalizer());
	}

	protected override IEnumerable<LocalizationTableEntry> GetExportedEntries() {
		return new List<LocalizationTableEntry>();
	}
    }
}
