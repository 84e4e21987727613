/*
 * Hides the snow camera and particle object while the camera is in top-down mode and shows them
 * otherwise.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class SnowEffectController : MonoBehaviour
    {
        public ParticleSystem system;
        public new Camera camera;

        void Update()
        {
            bool isTopDownMode = CameraManager.instance.activeMode is TopDownCameraMode;
            camera.enabled = !isTopDownMode;
            system.gameObject.SetActive(!isTopDownMode);
        }
    }
}
