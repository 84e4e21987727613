/*
 * Obsolete GathererHub subtype whose Awake always throws, naming this type.
 */
using System;

namespace ProjectAutomata {
    [Obsolete]
    public class DisconnectedGathererHub : GathererHub {
        private void Awake() {
            throw new Exception($"Do not use {typeof(DisconnectedGathererHub)}!");
        }
    }
}
