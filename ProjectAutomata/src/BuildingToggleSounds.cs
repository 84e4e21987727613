/*
 * Holds two game-data audio event references, named for on and off; it has no behaviour of its
 * own.
 */
using UnityEngine;

namespace ProjectAutomata
{
    
    public class BuildingToggleSounds : MonoBehaviour
    {
        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent onAudioEvent;

        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent offAudioEvent;
    }
    
}
