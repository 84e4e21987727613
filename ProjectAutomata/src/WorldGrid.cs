/*
 * Map overlay that shows a grid on the terrain. Fading in enables the GRID shader keyword and
 * drives a global grid alpha and a material height offset with the fade value, while a pollution
 * fog override eases toward zero density. Fading out eases the fog back; once finished, it
 * disables the keyword and restores the original density. Initialize must run first: it reads the
 * original density from the camera layer and makes sure the override volume has a fog setting.
 */
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    using UnityEngine;

    public class WorldGrid : MapOverlayBase
    {
        /// <summary>
        /// Multiplier from 0 to 1 on the original fog density.
        /// </summary>
        private float _targetFogDensity = 1;
        private float _currentFogDensity = 1;

        public PostProcessVolume overridePost;
        public PostProcessLayer postProcessLayer;

        [SerializeField] private Material material;
        [SerializeField] private float normalBump, gridBump;
        [SerializeField] private float _fogFadingDuration;

        private FloatParameter fogDensityParameter;

        private float _originalFogDensity;

        private static readonly int GlobalGridAlpha = Shader.PropertyToID("_GlobalGridAlpha");
        private static readonly int HeightOffset = Shader.PropertyToID("_HeightOffset");
        private static readonly int MainTexPolluted = Shader.PropertyToID("_MainTexPolluted");

        public override void Initialize()
        {
            _originalFogDensity = postProcessLayer.GetSettings<PollutionFog>().lockedCameraDensity;

            var fog = overridePost.profile.GetSetting<PollutionFog>();
            // Adds the setting when the profile lacks it, so there is always a parameter to
            // override.
            if (!fog)
            {
                fog = overridePost.profile.AddSettings<PollutionFog>();
            }

            fogDensityParameter = fog.lockedCameraDensity;
        }

        protected override void OnFadeStarted(FadeType fadeType)
        {
            if (fadeType == FadeType.FadingIn)
            {
                Shader.EnableKeyword("GRID");
                // Alpha starts at 0 so the grid fades in from invisible.
                Shader.SetGlobalFloat(GlobalGridAlpha, 0);
                _targetFogDensity = 0f;
            }
            else
            {
                _targetFogDensity = 1f;
            }
        }

        protected override void OnFadeFinished(FadeType fadeType)
        {
            if (fadeType == FadeType.FadingOut)
            {
                Shader.DisableKeyword("GRID");
                fogDensityParameter.Override(_originalFogDensity);
            }
        }

        protected override void FadeUpdate(FadeType fadeType, float fade)
        {
            Shader.SetGlobalFloat(GlobalGridAlpha, fade);
            // A fade of 0.5 puts the height offset halfway between normalBump and gridBump.
            material.SetFloat(HeightOffset, Mathf.Lerp(normalBump, gridBump, fade));
        }

        protected override void Update()
        {
            base.Update();

            // Stays null until Initialize runs.
            if (fogDensityParameter != null)
            {
                // The fog covers the full 0 to 1 range in _fogFadingDuration seconds of unscaled
                // time.
                _currentFogDensity = Mathf.MoveTowards(_currentFogDensity, _targetFogDensity,
                    Time.unscaledDeltaTime / _fogFadingDuration);
                fogDensityParameter.Override(_originalFogDensity * _currentFogDensity);


                if (InputManager.GetButtonDown(toggleButton) && isLocked)
                {
                    // While the overlay is locked, the toggle button flips only the fog target
                    // between 0 and 1.
                    _targetFogDensity = 1f - _targetFogDensity;
                }
            }
        }
        
        public void SetLocked(bool locked)
        {
            isLocked = locked;
        }
        protected void OnDestroy()
        {
            // Resets the material's grid keyword, offset, texture and alpha when this object is
            // destroyed.
            if (material)
            {
                material.DisableKeyword("GRID");
                material.SetFloat(HeightOffset, normalBump);
                material.SetTexture(MainTexPolluted, null);
                material.SetFloat(GlobalGridAlpha, 1);
            }
        }
    }
}
