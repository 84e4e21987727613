/*
 * Localizes and exports campaign text through one shared CampaignLocalizer, after first building a
 * map from each campaign step and objective to a localization key. DoLocalize and
 * GetExportedEntries both rebuild that map before walking the serialized campaign list, so the
 * keys always match the current campaign contents. Steps and objectives are grouped by
 * description, ignoring case. A description shared by several items keeps each item's own key,
 * while a unique description gets the campaign name as a prefix.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {
    public class CampaignLocalizationTable : LocalizationTable {
	private readonly CampaignLocalizer _localizer = new CampaignLocalizer();

	[SerializeField]
	private List<CampaignConfig> _campaigns;

	protected override void DoLocalize() {
		_localizer.SetKeyMap(BuildKeyMap());

		foreach (var campaign in _campaigns) {
			_localizer.Localize(campaign, string.Empty);
		}
	}

	protected override void AddLocalizers(List<ILocalizer> localizers) {
		localizers.Add(_localizer);
	}

	protected override IEnumerable<LocalizationTableEntry> GetExportedEntries() {
		_localizer.SetKeyMap(BuildKeyMap());

		var table = new List<LocalizationTableEntry>();
		foreach (var campaign in _campaigns) {
			_localizer.InitializeTable(campaign, table);
		}
		
		return table;
	}

	/// <summary>
	/// campaignMap records each step's and objective's owning campaign, because the prefix branch
	/// of the generic overload needs it. If one step object sits in two campaigns, the later
	/// campaign in the list wins.
	/// </summary>
	private Dictionary<object, string> BuildKeyMap() {
		var campaignMap = new Dictionary<object, CampaignConfig>();
		var keyMap = new Dictionary<object, string>();

		// Associate steps and objectives with their campaigns.
		foreach (var campaign in _campaigns) {
			foreach (var step in campaign.steps) {
				campaignMap[step] = campaign;

				foreach (var objective in step.objectives) {
					campaignMap[objective] = campaign;
				}
			}
		}
		
		// Process steps next.
		var steps = _campaigns.SelectMany(it => it.steps);
		// steps is a lazy query, so it is enumerated again when the objectives are grouped below.
		var stepsGroupedByDescription =
			steps.GroupBy(it => it.description, System.StringComparer.OrdinalIgnoreCase);
		BuildKeyMap(campaignMap, keyMap, stepsGroupedByDescription, it => it.localizationKey);

		// Process objectives next.
		var objectivesGroupedByName =
			steps
				.SelectMany(it => it.objectives)
				.GroupBy(it => it.description, System.StringComparer.OrdinalIgnoreCase);
		BuildKeyMap(campaignMap, keyMap, objectivesGroupedByName, it => it.localizationKey);
		return keyMap;
	}

	private void BuildKeyMap<T>(
			Dictionary<object, CampaignConfig> campaignMap, Dictionary<object, string> keyMap, IEnumerable<IGrouping<string, T>> groupings,
			System.Func<T, string> keyGetter
	) {
		foreach (var grouping in groupings) {
			// Example: two steps described "Build a farm" and "build a farm" share one group and
			// each keeps its own cleaned localizationKey. A lone objective "Deliver goods" keyed
			// "deliver" in campaign "Tutorial" becomes "Tutorial.deliver" before CleanUpKey.
			if (grouping.Count() > 1) {
				// If any of these entries share the same text, use their names.
				foreach (T thing in grouping) {
					keyMap[thing] = LocalizationUtility.CleanUpKey(keyGetter(thing));
				}
			}
			else {
				// Otherwise prefix their key with the campaign name.
				T thing = grouping.First();
				string key = $"{campaignMap[thing].name}.{keyGetter(thing)}";
				keyMap[thing] = LocalizationUtility.CleanUpKey(key);
			}
		}
	}
    }
}
