/*
 * Holds the name and the value text of one scenario property row; both are set by the constructor
 * and can be changed later.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class ScenarioPropertyUIView {
        public string name { get; set; }
        public string value { get; set; }
        public ScenarioPropertyUIView(string name, string value) {
            this.name = name;
            this.value = value;
        }
    }
}
