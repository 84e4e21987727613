/*
 * On each main-thread update, mutes the vehicle's proximity audio while the vehicle moves slower
 * than movementThreshold. Otherwise it queues the source if needed and sets fullVolume.
 */
using UnityEngine;

namespace ProjectAutomata {
    public class VehicleAudio : VehicleBehaviour, IVehicleMainThreadUpdate {
        public float movementThreshold = 0.1f;
        public float fullVolume = 1f;

        private LazyComponentRef<IMover> _mover;
        private LazyComponentRef<ProximityBasedAudioSource> _audioSource;

        private IMover mover => _mover.Get(this);
        private ProximityBasedAudioSource audioSource => _audioSource.Get(this);

        public void MainThreadUpdate() {
            if (mover.currentMovementSpeed < movementThreshold) {
                // The source isn't stopped here; only its volume drops to zero.
                audioSource.volume = 0f;
            } else {
                if (!audioSource.isQueued) {
                    audioSource.Queue();
                }

                audioSource.volume = fullVolume;
            }
        }
    }
}
