/*
 * Finds newly born particles by tagging each one through its Custom1 data. In LateUpdate, each
 * particle whose tag is still zero fires onBirthEvent once and gets the next counter value. The
 * tags are written back so the same particle is not reported again. Both buffers are sized in
 * Awake from maxParticles.
 */
using UnityEngine;

namespace ProjectAutomata
{
    using System;
    using System.Collections.Generic;

    public class ParticleLifetimeEvents : MonoBehaviour
    {
        public ParticleSystem particleSystem;
        private ParticleSystem.Particle[] particles;

        private List<Vector4> customData;

        private float indexCounter;

        public event Action<ParticleSystem.Particle> onBirthEvent;

        private float NextIndex()
        {
            // Pre-increment makes the first tag 1, so assigned tags are nonzero.
            return ++indexCounter;
        }

        private void Awake()
        {
            // GetParticles fills at most this many entries, so particles beyond the size set in
            // Awake are not checked.
            particles = new ParticleSystem.Particle[particleSystem.main.maxParticles];
            customData = new List<Vector4>(particleSystem.main.maxParticles);
        }

        private void LateUpdate()
        {
            if (particleSystem.particleCount == 0)
            {
                return;
            }

            int count = particleSystem.GetParticles(particles);
            particleSystem.GetCustomParticleData(customData, ParticleSystemCustomData.Custom1);

            for (int i = 0; i < count; i++)
            {
                // A particle that has not been tagged yet reads as zero.
                if (Mathf.Approximately(customData[i].x, 0f))
                {
                    onBirthEvent?.Invoke(particles[i]);

                    customData[i] = new Vector4(NextIndex(), 0f, 0f, 0f);
                }
            }

            // Without this write-back, each particle would fire again every frame.
            particleSystem.SetCustomParticleData(customData, ParticleSystemCustomData.Custom1);
        }

        private void Reset()
        {
            particleSystem = GetComponent<ParticleSystem>();
        }
    }
}
