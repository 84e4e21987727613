/*
 * Exposes three inspector-set flags through IBuildModeInfo, answering whether the object may be
 * duplicated, demolished or undone; each defaults to true.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class BuildModeInfo : MonoBehaviour, IBuildModeInfo {
        public bool canBeDuplicated = true;
        public bool canBeDemolished = true;
        public bool canUndo = true;

        public bool CanBeDuplicated() => this.canBeDuplicated;

        public bool CanBeDemolished() => this.canBeDemolished;

        public bool CanBeUndone() => this.canUndo;
    }
}
