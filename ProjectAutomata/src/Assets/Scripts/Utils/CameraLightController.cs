/*
 * Every frame, copies the lighting values held by the post-process layer's LightingProperties onto
 * three lights and the scene's ambient sky, equator and ground colours. When the camera manager's
 * active mode is a LockedCameraMode, the light intensities and ambient colours are then scaled by
 * a looping curve sampled at the camera's yaw. This lets the lighting change as the view rotates.
 * A single curve object is rewritten before each of the four samples.
 */
using ProjectAutomata;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Assets.Scripts.Utils
{
    public class CameraLightController : MonoBehaviour
    {
        public Light mainLight;
        public Light secondLight;
        public Light thirdLight;
        [ColorUsage(false, true)]
        public Color equatorColor;
        public WorldThemeManager themeManager;
        public PostProcessLayer layer;
        public CameraRotationController rotationController;
        /// <summary>
        /// Scratch curve shared by all four rotation multipliers; its five keys sit at quarter
        /// turns, and Loop wrapping repeats the cycle for times past 1.
        /// </summary>
        private AnimationCurve _tmpCurve = new AnimationCurve()
        {
            postWrapMode = WrapMode.Loop,
            keys = new Keyframe[]
            {
                new Keyframe(0, 1),
                new Keyframe(0.25f, 1.0f),
                new Keyframe(0.50f,1.0f),
                new Keyframe(0.75f, 1.0f),
                new Keyframe(1.0f, 1.0f)
            }
        };

        private void Update()
        {
            var settings = layer.GetSettings<LightingProperties>();
            mainLight.enabled = settings.enableMainSun;
            secondLight.enabled = settings.enableSecondSun;
            thirdLight.enabled = settings.enableThirdSun;

            mainLight.color = settings.mainLightColor;
            secondLight.color = settings.secondLightColor;
            thirdLight.color = settings.thirdLightColor;

            mainLight.intensity = settings.mainSunIntensity;
            secondLight.intensity = settings.secondSunIntensity;
            thirdLight.intensity = settings.thirdSunIntensity;
            RenderSettings.ambientSkyColor = settings.skyColor;
            RenderSettings.ambientEquatorColor = settings.equatorColor;
            RenderSettings.ambientGroundColor = settings.groundColor;
            // Scaling runs after this frame's base values are assigned, so the multipliers never
            // compound across frames.
            if (CameraManager.instance.activeMode as LockedCameraMode)
            {
                // Yaw as a fraction of a full turn: 90 degrees gives 0.25, which evaluates to the
                // multiplier's y component.
                var rotationPoint = this.rotationController.currentYaw / 360.0f;
                UpdateCurve(ref _tmpCurve, settings.mainSunRotationIntensityMultiply);
                this.mainLight.intensity *= _tmpCurve.Evaluate(rotationPoint);

                UpdateCurve(ref _tmpCurve, settings.secondSunRotationIntensityMultiply);
                this.secondLight.intensity *= _tmpCurve.Evaluate(rotationPoint);

                UpdateCurve(ref _tmpCurve, settings.thirdSunRotationIntensityMultiply);
                this.thirdLight.intensity *= _tmpCurve.Evaluate(rotationPoint);

                // One factor scales all three ambient colours equally.
                UpdateCurve(ref _tmpCurve, settings.ambientLightRotationIntensityMultiply);
                var light = _tmpCurve.Evaluate(rotationPoint);
                RenderSettings.ambientSkyColor *= light;
                RenderSettings.ambientEquatorColor *= light;
                RenderSettings.ambientGroundColor *= light;
            }
        }

        /// <summary>
        /// Rewrites the five keys in place, in time order. The last key reuses x, so the value at 1
        /// matches the value at 0 and the loop joins without a jump.
        /// </summary>
        private void UpdateCurve(ref AnimationCurve curve, Vector4 val)
        {
            curve.MoveKey(0, new Keyframe(0, val.x));
            curve.MoveKey(1, new Keyframe(0.25f, val.y));
            curve.MoveKey(2, new Keyframe(0.50f, val.z));
            curve.MoveKey(3, new Keyframe(0.75f, val.w));
            curve.MoveKey(4, new Keyframe(1.0f, val.x));
        }
    }
}
