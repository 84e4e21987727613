/*
 * Holds plain data for a scenario status display. A category has a name and a list of entries, and
 * can be collapsed. Each entry carries progress values, status texts, an icon, a colour and
 * completed and optional flags.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    public class ScenarioCategoryUIView {
        public ScenarioCategory category { get; set; }
        public string name { get; set; }
        public List<ScenarioComponentEntryUIView> elements = new List<ScenarioComponentEntryUIView>();
        /// <summary>
        /// False by default, so categories start expanded.
        /// </summary>
        public bool minimized { get; set; }

        public void ToggleMinimized() {
            minimized = !minimized;
        }
    }

    public class ScenarioComponentEntryUIView {
        public int index { get; set; }
        public float progress { get; set; }
        public float constraintProgress { get; set; }
        public string description { get; set; }
        public string status { get; set; }
        public string constraintStatus { get; set; }
        public SVGImporter.SVGAsset icon { get; set; }
        public Color color { get; set; }
        public bool completed { get; set; }
        public bool optional { get; set; }
    }
}
