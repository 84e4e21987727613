/*
 * Serializable option value holding the win-one flag and the list of objective categories for a
 * scenario.
 */
using System;
using System.Collections.Generic;

namespace ProjectAutomata
{
    [Serializable]
    public class ScenarioOptionObjectivesData
    {
        public bool winOneMode;
        public List<ScenarioObjectivesListViewUI.ObjectiveCat> categories = new List<ScenarioObjectivesListViewUI.ObjectiveCat>();
    }
}
