/*
 * Sets the simulation speed of every child particle system from a curve of the current time scale
 * relative to the last game speed level. It reapplies only when the time scale changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class ParticleSpeedControl : MonoBehaviour
    {
        public AnimationCurve speedCurve = AnimationCurve.Constant(0, 1, 1);

        private List<ParticleSystem> _particleSystems = new List<ParticleSystem>();

        /// <summary>
        /// Negative infinity never matches a time scale, so the first Update always applies.
        /// </summary>
        private float _timeScaleLastFrame = float.NegativeInfinity;

        private void Update()
        {
            if (Mathf.Approximately(_timeScaleLastFrame, Time.timeScale))
                return;

            ApplySpeedMultiplier();

            _timeScaleLastFrame = Time.timeScale;
        }

        private void ApplySpeedMultiplier()
        {
            // The last speed level is the divisor: with a last level of 4 and a time scale of 2,
            // the curve is evaluated at 0.5.
            float td = ManagerBehaviour<SpeedControls>.instance.speedLevels[ManagerBehaviour<SpeedControls>.instance.levelCount-1];
            float ct = Time.timeScale / td;
            float speedScale = speedCurve.Evaluate(ct);
            
            _particleSystems.Clear();
            // Children are collected again on each change, so systems added since the last change
            // are included.
            GetComponentsInChildren(_particleSystems);

            foreach (ParticleSystem particles in _particleSystems)
            {
                ParticleSystem.MainModule main = particles.main;
                main.simulationSpeed = speedScale;
            }
        }
    }
}
