/*
 * Migrates saves to version 111 by filtering HelpManager's saved "dismissed" list. Each string
 * entry is read back and written out again, unless it matches one retired help topic, compared
 * without regard to case.
 */
using System;
using System.IO;

namespace ProjectAutomata
{
    [SavegameUpdater(version = 111)]
    public class SavegameUpdater111 : SavegameUpdater
    {
        public override void UpdateSavegame(Savegame savegame)
        {
            AddUpdater(typeof(HelpManager), new UpdateObjectDelegate<ManagerSaveData>(UpdateHelpManager));
            base.UpdateSavegame(savegame);
        }

        private void UpdateHelpManager(ManagerSaveData data)
        {
            SavegameUpdaterUtility.FilterSavegameCollection<HelpManager, string>(
                "dismissed",
                data,
                (BinaryReader reader) => reader.ReadString(),
                (string entry) => !string.Equals(entry, "Opening a AI Owned Building", StringComparison.OrdinalIgnoreCase),
                (BinaryWriter writer, string entry) => writer.Write(entry));
        }
    }
}
