/*
 * Plays an audio event at the world position of each newly born particle that a
 * ParticleLifetimeEvents component reports, using the sound-effects volume option. It subscribes
 * in Awake and unsubscribes in OnDestroy.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class ParticleAudioEventTrigger : MonoBehaviour
    {
        public ParticleLifetimeEvents events;
        public AudioEvent audioEvent;

        private void Reset()
        {
            // Fills the reference when the component is added or reset in the editor.
            events = GetComponent<ParticleLifetimeEvents>();
        }

        private void Awake()
        {
            events.onBirthEvent += OnBirth;
        }

        private void OnBirth(ParticleSystem.Particle particle)
        {
            Vector3 position;
            // Particle positions are in the simulation space: local space goes through the
            // system's transform, custom space goes through the configured transform, and world
            // space is used as it is.
            if (events.particleSystem.main.simulationSpace == ParticleSystemSimulationSpace.Local)
            {
                position = events.particleSystem.transform.TransformPoint(particle.position);
            }
            else if (events.particleSystem.main.simulationSpace == ParticleSystemSimulationSpace.Custom)
            {
                position = events.particleSystem.main.customSimulationSpace.TransformPoint(particle.position);
            }
            else
            {
                position = particle.position;
            }
            

            SoundManager.instance.PlayOneShot(audioEvent, position, GameOptions.soundEffectsValue, 0);
        }

        private void OnDestroy()
        {
            events.onBirthEvent -= OnBirth;
        }
    }
}
