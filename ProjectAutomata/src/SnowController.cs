/*
 * Each frame drives the camera-attached snow particles. Their emission follows the snow settings
 * on the post-process layer. A custom view-projection matrix, built from the particle position,
 * the camera rotation and the configured fov and clip planes, is published to shaders as
 * _ScreenSpaceCustomViewProjectionMatrix.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;

namespace ProjectAutomata
{
    public class SnowController : MonoBehaviour
    {
        public PostProcessLayer mainLayer;
        public int snowRate;
        public ParticleSystem snowParticles;
        public Vector3 offset;
        public float fov;
        public float zNear;
        public float zFar;

        static readonly int screenSpaceCustomViewProjectionMatrix = Shader.PropertyToID("_ScreenSpaceCustomViewProjectionMatrix");

        void Update()
        {
            var snowProfile = mainLayer.GetSettings<SnowProperties>();

            var amount = GameOptions.cameraParticles ? snowProfile.snowParticlesAmount.value : 0f;

            var emission = snowParticles.emission;
            // Raising the clamped amount to the fourth power keeps emission low until the amount
            // nears 1: snowRate 100 at amount 0.5 emits 6.25.
            emission.rateOverTimeMultiplier = this.snowRate * Mathf.Pow(Mathf.Clamp01(amount), 4.0f);
            snowParticles.transform.localPosition = new Vector3(0, 0, CameraManager.instance.targetCamera.nearClipPlane + 1);

            // Scale (1,-1,-1) negates the y and z axes of the placed frame before it is inverted
            // into a view matrix.
            var viewMatrix = Matrix4x4.Inverse(
                Matrix4x4.TRS(
                    CameraManager.instance.targetCamera.transform.TransformPoint(snowParticles.transform.localPosition - offset),
                    CameraManager.instance.targetCamera.transform.rotation,
                    new Vector3(1f, -1f, -1f)
                )
            );

            Shader.SetGlobalMatrix(
                screenSpaceCustomViewProjectionMatrix,
                GL.GetGPUProjectionMatrix(
                    Matrix4x4.Perspective(
                        fov,
                        CameraManager.instance.targetCamera.aspect,
                        zNear,
                        zFar
                    ),
                    false
                ) * viewMatrix
            );
        }
    }
}
