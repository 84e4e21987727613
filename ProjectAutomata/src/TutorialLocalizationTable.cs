/*
 * Localization table for a fixed, serialized array of Tutorial assets, all handled by a single
 * TutorialLocalizer instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
public class TutorialLocalizationTable : LocalizationTable
{
    [SerializeField]
    private Tutorial[] _tutorials;

    private ILocalizer _localizer = new TutorialLocalizer();

    protected override void DoLocalize()
    {
        foreach (var tutorial in _tutorials)
        {
            // The key is left empty because TutorialLocalizer builds all of its keys from the
            // tutorial name.
            _localizer.Localize(tutorial, string.Empty);
        }
    }

    protected override void AddLocalizers(List<ILocalizer> localizers)
    {
        localizers.Add(_localizer);
    }

    protected override IEnumerable<LocalizationTableEntry> GetExportedEntries()
    {
        // Yields one entry per tutorial, since InitializeTable adds a single entry keyed by the
        // tutorial name.
        var entries = new List<LocalizationTableEntry>();
        foreach (var tutorial in _tutorials)
        {
            _localizer.InitializeTable(tutorial, entries);
        }
        return entries;
    }
}
}
