/*
 * Fills a dictionary that maps int keys to lists of savegame updaters.
 */
using System.Collections.Generic;

namespace ProjectAutomata
{
    public interface ISavegameUpdaterLocator
    {
        void GetUpdaters(Dictionary<int, List<ISavegameUpdater>> updaters);
    }
}
