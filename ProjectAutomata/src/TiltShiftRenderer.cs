/*
 * Renders the tilt-shift blur in a single fullscreen pass. Each frame it casts a ray through a
 * point between screen centre and mouse onto the water-level plane to find the focus distance. It
 * then feeds zoom-scaled blur strength, a capped blur radius, aspect, time, noise and a rotating
 * blue-noise texture to the shader.
 */
using UnityEngine.Rendering;

namespace ProjectAutomata
{
    using UnityEngine;
    using UnityEngine.Rendering.PostProcessing;

    public class TiltShiftRenderer : PostProcessEffectRenderer<TiltShift>
    {
        /// <summary>
        /// Shader property IDs are looked up once and reused every frame.
        /// </summary>
        private static readonly int tiltShiftDistance = Shader.PropertyToID("_TiltShiftDistance");
        private static readonly int shiftMultiply = Shader.PropertyToID("_TiltShiftMultiply");
        private static readonly int coC = Shader.PropertyToID("_MaxCoC");
        private static readonly int rcpAspect = Shader.PropertyToID("_RcpAspect");
        private static readonly int unscaledTime = Shader.PropertyToID("_UnscaledTime");
        private static readonly int noiseAmount = Shader.PropertyToID("_NoiseAmount");
        private static readonly int tex = Shader.PropertyToID("_NoiseTex");
        /// <summary>
        /// Moves to the next blue-noise texture each frame, so the noise pattern changes over time.
        /// </summary>
        private int noiseTextureIndex;
        private Shader _tiltShiftShader;

        /// <summary>
        /// Kernel size over screen height, capped at 0.05. Kernel 10 at 1080 pixels gives about
        /// 0.0093, while at 100 pixels the 0.1 result is clamped to 0.05.
        /// </summary>
        private float CalculateMaxCoCRadius(int screenHeight) {
            float coc = settings.kernelSize;
            return Mathf.Min(0.05f, coc / screenHeight);
        }

        public override void Init() {
            _tiltShiftShader = Shader.Find("Hidden/Custom/TiltShift");
        }

        public override void Render(PostProcessRenderContext context) {
            var cmd = context.command;
            cmd.BeginSample("TiltShift");

            var sheet = context.propertySheets.Get(_tiltShiftShader);
            var cam = context.camera;
            // Horizontal plane at the water level, used as the focus surface.
            var shiftPlane = new Plane(Vector3.up, Vector3.up * World.Water.waterLevel);
            float enterWaterDistance;
            var mouseMoveScreen = (Vector2)Input.mousePosition;
            var center = new Vector2(context.screenWidth * 0.5f, context.screenHeight * 0.5f);
            mouseMoveScreen -= center;
            var focusScreenRay = cam.ScreenPointToRay(center + (mouseMoveScreen * settings.mouseControlAmount));
            shiftPlane.Raycast(focusScreenRay, out enterWaterDistance);
          
            // Focus distance sent to the shader is the near clip distance plus the distance along
            // the ray to the water plane.
            sheet.properties.SetFloat(tiltShiftDistance, cam.nearClipPlane + enterWaterDistance);

            // Blur strength is set only while a locked camera mode is active; in other modes this
            // frame leaves _TiltShiftMultiply untouched.
            if (CameraManager.instance) {
                if (CameraManager.instance.activeMode is LockedCameraMode lockedCamera) {
                    var blurDistanceMul = settings.blurDistance.value.Evaluate(lockedCamera.normalizedZoom);
                    blurDistanceMul *= settings.blurDistanceMultiplier;
                    sheet.properties.SetFloat(shiftMultiply, blurDistanceMul);
                }
            }

            var cocRadius = CalculateMaxCoCRadius(context.screenHeight);

            sheet.properties.SetFloat(coC, cocRadius);
            // Height divided by width, so 1920x1080 gives about 0.56.
            sheet.properties.SetFloat(rcpAspect, (float)context.screenHeight / context.screenWidth);
            sheet.properties.SetFloat(unscaledTime, Time.unscaledTime);
            sheet.properties.SetFloat(noiseAmount, settings.noiseAmount);
            var textures = context.resources.blueNoise256;
            // Increments before use, so the first frame uses texture 1 and the index wraps to 0
            // after the last one.
            if (++noiseTextureIndex >= textures.Length)
            {
                noiseTextureIndex = 0;
            }
            var texture = textures[noiseTextureIndex];
            sheet.properties.SetTexture(tex, texture);
            // Draws the source into the destination with pass 0 of the tilt-shift shader.
            RuntimeUtilities.BlitFullscreenTriangle(cmd, context.source, context.destination, sheet, 0);
            cmd.EndSample("TiltShift");
        }
    }
}
