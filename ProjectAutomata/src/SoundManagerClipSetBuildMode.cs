/*
 * Asset listing the build-mode demolish sounds; GetClips maps each SOUNDKEY constant to its
 * AudioEvent field.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata {
    [CreateAssetMenu(fileName = "BuildModeClipSet.asset", menuName = "Audio/Audio Clip Set - BuildMode", order = 1)]
    public class SoundManagerClipSetBuildMode : SoundManagerClipSet {
        /// <summary>
        /// Lookup keys for GetClips; each maps to the field of the matching name.
        /// </summary>
        public const string SOUNDKEY_DEMOLISH_ROAD = "DemolishRoad";
        public const string SOUNDKEY_DEMOLISH_RAIL = "DemolishRail";
        public const string SOUNDKEY_DEMOLISH_TREE = "DemolishTree";
        public const string SOUNDKEY_DEMOLISH_BUILDING = "DemolishBuilding";

        public AudioEvent demolishRoad;

        public AudioEvent demolishRail;

        public AudioEvent demolishTree;

        public AudioEvent demolishBuilding;

        public override Dictionary<string, AudioEvent> GetClips() {
            // Built once and cached in clips. Later edits to the AudioEvent fields aren't picked
            // up, and unassigned fields are stored as null entries.
            if (clips == null) {
                clips = new Dictionary<string, AudioEvent>();

                clips.Add(SOUNDKEY_DEMOLISH_ROAD, demolishRoad);
                clips.Add(SOUNDKEY_DEMOLISH_RAIL, demolishRail);
                clips.Add(SOUNDKEY_DEMOLISH_TREE, demolishTree);
                clips.Add(SOUNDKEY_DEMOLISH_BUILDING, demolishBuilding);
            }

            return clips;
        }
    }
}
