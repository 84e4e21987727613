/*
 * Holds the tunable settings for a full-screen pollution fog post-processing effect that draws
 * after the rest of the post-processing stack. Each public field is a Post Processing Stack
 * parameter object, so volumes can override and blend it, and the PollutionFogRenderer named in
 * the attribute receives the resolved values. Most density, noise and lighting settings come as
 * Near/Far pairs stored as independent values, and nothing here combines them. The class has no
 * methods and only declares data with defaults and editor limits.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Unity.Mathematics;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
    [Serializable]
    [PostProcess(typeof(PollutionFogRenderer), PostProcessEvent.AfterStack, "Rise Of Industry/Pollution Fog", true)]
    public class PollutionFog : PostProcessEffectSettings
    {
        /// <summary>
        /// Starts as an AnimationCurve with no keys, and Unity evaluates a keyless curve to zero,
        /// so keys must be added in a profile before the curve gives other values.
        /// </summary>
        public AnimationCurveParameter zoomCurve = new AnimationCurveParameter { value = new AnimationCurve() };
        /// <summary>
        /// ColorUsage(true, true) makes the colour pickers below show alpha and allow HDR values
        /// above 1.
        /// </summary>
        [Header("Color")]
        [ColorUsage(true, true), Tooltip("The overall color of the fog. This will be the main fog color if no fog color noise is applied.")]
        public ColorParameter fogColor = new ColorParameter();
        [ColorUsage(true, true), Tooltip("The second fog color noise. This will be the mixed fog color when fog color noise is added.")]
        public ColorParameter fogColor2 = new ColorParameter();
        [ColorUsage(true, true), Tooltip("The produced fog color. This will be the fog color of the gameplay affecting pollution.")]
        public ColorParameter gameplayFogColor = new ColorParameter();
        [ColorUsage(true, true), Tooltip("The second produced fog color. This will be the second fog color of the gameplay affecting pollution.")]
        public ColorParameter gameplayFogColor2 = new ColorParameter();
        /// <summary>
        /// FormerlySerializedAs lets profiles saved under the old field name load into this field.
        /// Removing it resets those saved gradients to the default.
        /// </summary>
        [Tooltip("Multiplied Color based on the zoom of the camera. This color affect all the fog."), FormerlySerializedAs("fogZoomColorGradient")]
        public GradientParameter zoomColorGradient = new GradientParameter();

        [Header("Density")]
        [Tooltip("What is the min pollution displayed globally, regardless of actual pollution.")]
        public FloatParameter globalAddNear = new FloatParameter();
        public FloatParameter globalAddFar = new FloatParameter();
        [Tooltip("By how much is the fog height offset globally.")]
        public FloatParameter globalHeightOffsetNear = new FloatParameter();
        public FloatParameter globalHeightOffsetFar = new FloatParameter();
        /// <summary>
        /// Range only shapes the inspector slider to 0 to 12. Values set from code are not clamped
        /// here.
        /// </summary>
        [Tooltip("Height of the pollution when using locked camera."), Range(0, 12)]
        public FloatParameter lockedHeight = new FloatParameter();
        [Tooltip("Density of the pollution fog when using locked camera."), Range(0, 1)]
        public FloatParameter lockedCameraDensity = new FloatParameter();
        [Tooltip("Height of the pollution when using free camera."), Range(0, 12)]
        public FloatParameter freeHeight = new FloatParameter();
        [Tooltip("Density of the fog when using the free camera."), Range(0, 1)]
        public FloatParameter freeCameraDensity = new FloatParameter();

        [Header("Noise")]
        [Tooltip("Fog Noise. Red is density noise and is added to density. Pollution density is multiplied by noise. Green is height noise. Height noise multiplies terrain height. Blue is fog color noise.  Fog color noise will mix the two fog colors.")]
        public TextureParameter pollutionNoise = new TextureParameter {defaultState = TextureParameterDefault.White};
        [Tooltip("How much should the noise texture repeat."), FormerlySerializedAs("pollutionNoiseSize"), Range(0.1f, 10f)]
        public FloatParameter noiseSizeNear = new FloatParameter { value = 1f };
        [Range(0.1f, 10f)]
        public FloatParameter noiseSizeFar = new FloatParameter { value = 1f };
        [Tooltip("How much should the noise affect the color. This controls the mixing of the two fog colors."), FormerlySerializedAs("fogColorNoiseAmount"), Range(0f, 1f)]
        public FloatParameter colorNoiseNear = new FloatParameter();
        [Range(0f, 1f)]
        public FloatParameter colorNoiseFar = new FloatParameter();
        [Tooltip("How much should pollution noise affect the density of the fog." + 
            "This is a global multiplier and will also affect globally added fog."), FormerlySerializedAs("pollutionDensityNoiseAmount"), Range(0f, 1f)]
        public FloatParameter densityNoiseNear = new FloatParameter();
        [Range(0f, 1f)]
        public FloatParameter densityNoiseFar = new FloatParameter();
        /// <summary>
        /// Both older names map onto this field, so profiles saved under either one still load its
        /// value.
        /// </summary>
        [Tooltip("How much should the globally added fog's density be affected by the noise."), FormerlySerializedAs ("additiveDensityNoise"), FormerlySerializedAs ("pollutionAddDensityNoiseAmount"), Range(0f, 1f)]
        public FloatParameter additiveDensityNoiseNear = new FloatParameter { value = 1f };
        [Range(0f, 1f)]
        public FloatParameter additiveDensityNoiseFar = new FloatParameter { value = 1f };
        [Tooltip("How much should the noise affect the height of the fog. This value is additive."), FormerlySerializedAs("heightNoise"), FormerlySerializedAs("pollutionHeightNoiseAmount"), Range(0f, 3f)]
        public FloatParameter heightNoiseNear = new FloatParameter { value = 1f };
        [Range(0f, 3f)]
        public FloatParameter heightNoiseFar = new FloatParameter { value = 1f };

        [Header("Distortion")]
        [Tooltip("How much should the noise be distorted."), FormerlySerializedAs ("densityNoiseDistortion"), FormerlySerializedAs("pollutionDensityNoiseDistortion"), Range(0f, 1f)]
        public FloatParameter noiseDistortion = new FloatParameter();
        [Tooltip("How big should the noise that simulates fog movement be."), FormerlySerializedAs ("movementNoiseSize"), FormerlySerializedAs("pollutionMovementNoiseSize"), Range(0f, 1f)]
        public FloatParameter distortionSize = new FloatParameter { value = 1f };
        [Tooltip("How fast should the fog move."), FormerlySerializedAs ("movementSpeed"), FormerlySerializedAs("pollutionMovementAmount"), Range(0f, 1f)]
        public FloatParameter distortionSpeed = new FloatParameter { value = 1f };
        
        [Header("Lighting")]
        public BoolParameter enableLighting = new BoolParameter();
        [Tooltip("Changes the extent of veiling effects. For maximum quality, use integer values. Because this value changes the internal iteration count, You should not animating it as it may introduce issues with the perceived radius."), Range(1f, 10f)]
        public FloatParameter diffusionNear = new FloatParameter { value = 7 };
        [Range(0f, 10f)]
        public FloatParameter diffusionFar = new FloatParameter { value = 7 };
        [Tooltip("Filters out pixels under this level of brightness. Value is in gamma-space."), Min(0)]
        public FloatParameter threshold = new FloatParameter { value = 1 };
        [Range(0f, 4f)]
        public FloatParameter lightSaturation = new FloatParameter { value = 1 };
        [Min(0f)]
        public FloatParameter lightBrightness = new FloatParameter { value = 10 };
        [Range(0f, 1f)]
        public FloatParameter lightNoise = new FloatParameter { value = 1 };
        [Range(0f, 1f)]
        public FloatParameter shadowEffect = new FloatParameter { value = 0.1f };
        /// <summary>
        /// Also begins as a keyless curve and evaluates to zero until it is given keys.
        /// </summary>
        public AnimationCurveParameter lightBrightnessZoomCurve = new AnimationCurveParameter { value = new AnimationCurve() };


    }

        
}
