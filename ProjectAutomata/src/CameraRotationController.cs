/*
 * Rotates the camera in 90-degree yaw steps and through a list of pitch angles, using buttons and
 * an axis. targetYaw and targetPitchIndex are saved in savegames. Input only changes these
 * targets. Each frame, the camera's Euler angles are then smooth-damped toward TargetRotation (the
 * default rotation plus pitch and yaw) until a frame brings no visible change, at which point they
 * snap to the exact target. SetPitchAngles has to be called before the first UpdateCamera or
 * TargetRotation read, because GetPitch reads pitchAngles.Length.
 */
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    [SavegameManagerObject]
    public class CameraRotationController : CameraController, IInputButtonBlockHandler
    {
        private float[] pitchAngles;
        [GameDataObjectProperty(typeof(InputButton), null)] 
        [SerializeField] 
        private InputButton rotateRightButton = null;
        [GameDataObjectProperty(typeof(InputButton), null)] 
        [SerializeField] 
        private InputButton rotateLeftButton = null;
        [GameDataObjectProperty(typeof(InputButton), null)] 
        [SerializeField] 
        private InputButton rotatePitchAxis = null;
        [SerializeField] private float animationDuration = 0.1f;
        [GameDataObjectProperty(typeof(AudioEvent), null)] 
        [SerializeField] 
        private AudioEvent rotateAudioEvent = null;
        private bool animatingRotation;

        public Vector3 TargetRotation =>
            _defaultCameraRotation + new Vector3(GetPitch(), targetYaw, 0);

        public bool cameraRotated { get; private set; }

        [SavegameSerialized]
        private float targetYaw;

        private float animationVelocityYaw;
        private float animationVelocityPitch;

        [SavegameSerialized]
        private int targetPitchIndex = 2;

        private Vector3 _defaultCameraRotation = Vector3.zero;

        /// <summary>
        /// Taken from the local rotation, so the value is not re-wrapped. For example, a local yaw
        /// of 270 with a default yaw of 0 gives 270, not -90.
        /// </summary>
        public float currentYaw => ManagerBehaviour<CameraManager>.instance.targetCamera.transform.localRotation.eulerAngles.y -
                                   _defaultCameraRotation.y;

        /// <summary>
        /// A negative index counts as 0, and the index wraps by the list length. For example, with
        /// 2 angles the default index 2 selects angle 0.
        /// </summary>
        private float GetPitch()
        {
            if (pitchAngles.Length == 0)
            {
                return 0;
            }
            return pitchAngles[Mathf.Max(targetPitchIndex, 0) % pitchAngles.Length];
        }

        public override void UpdateCamera(Camera targetCamera)
        {
            cameraRotated = false;
            
            if (ManagerBehaviour<TutorialManager>.instance.IsCameraLocked(CameraLockOptions.Rotate))
            {
                return;
            }
            
            var rightButtonDown = InputManager.GetButtonDown(rotateRightButton);
            var leftButtonDown = InputManager.GetButtonDown(rotateLeftButton);
            var axisRaw = InputManager.GetAxis(rotatePitchAxis);
            if ((rightButtonDown || leftButtonDown || axisRaw != 0) && CanRotateCamera())
            {
                // Right subtracts 90 and takes precedence over left. targetYaw keeps accumulating
                // without being wrapped, and SmoothDampAngle handles the angles that exceed 360.
                targetYaw += rightButtonDown ? -90 : leftButtonDown ? 90 : 0;
                // Each input moves the pitch one step at most, clamped to the range of valid
                // indices.
                this.targetPitchIndex = Mathf.Clamp(targetPitchIndex + (axisRaw > 0 ? 1 : axisRaw < 0 ? -1 : 0), 0,
                    this.pitchAngles.Length - 1);
                // The sound and the event fire for any accepted input, including a pitch-only
                // change. The event value is 1 only for right, and -1 for left and for pitch-only
                // changes.
                SoundManager.instance.PlayOneShot(this.rotateAudioEvent, new Vector3?(), GameOptions.soundEffectsValue);
                animatingRotation = true;
                cameraRotated = true;
                var action = new CameraManipulatedGameAction(CameraManipulationType.Rotate, (rightButtonDown ? 1 : -1));
                ManagerBehaviour<EventDispatcher>.instance.DispatchEvent(new GameActionPerformedEvent(action,Player.activeActor));
            }

            if (animatingRotation)
            {
                AnimateCameraRotation(targetCamera.transform);
            }
        }

        /// <summary>
        /// Rotation is allowed if the pointer is not over UI, or the UI hit has no object, or an
        /// ancestor of that object has AllowZoomIfPointerOver. In every case, no text may be being
        /// typed.
        /// </summary>
        private bool CanRotateCamera()
        {
            return (!Utils.IsPointerOverUI(out var gameObject) || 
                !gameObject || (gameObject.GetComponentInParent<AllowZoomIfPointerOver>()))
                 && !Utils.IsInputtingTextToUI();
        }

        /// <summary>
        /// World Euler angles are damped per axis with animationDuration as the smoothing time, no
        /// speed limit and unscaled time, so the animation runs while paused. The velocity fields
        /// carry the damping state from frame to frame.
        /// </summary>
        private void AnimateCameraRotation(Transform targetCamera)
        {
            var targetRotation = targetCamera.eulerAngles;
            var prevYaw = targetRotation.y;
            var prevPitch = targetRotation.x;
            targetRotation.y = Mathf.SmoothDampAngle(targetRotation.y, TargetRotation.y, 
                ref this.animationVelocityYaw, this.animationDuration, 
                float.PositiveInfinity , Time.unscaledDeltaTime );
            targetRotation.x = Mathf.SmoothDampAngle(targetRotation.x, this.TargetRotation.x, 
                ref this.animationVelocityPitch, this.animationDuration, 
                float.PositiveInfinity, Time.unscaledDeltaTime );
            // When a frame changes neither angle noticeably, the angles snap to the exact target
            // and animation stops until the next input.
            if (Mathf.Approximately(targetRotation.y, prevYaw) && Mathf.Approximately(targetRotation.x, prevPitch))
            {
                targetRotation.y = TargetRotation.y;
                targetRotation.x = TargetRotation.x;
                this.animatingRotation = false;
            }
            targetCamera.rotation = Quaternion.Euler(targetRotation);
        }

        public void RegisterInputBlockers()
        {
            InputManager.instance.SetBlockHandler(this, new[]
            {
                this.rotateLeftButton,
                this.rotateRightButton
            });
        }

        public void UnregisterInputBlockers()
        {
            InputManager.instance.RemoveBlockHandler(this, new[]
            {
                this.rotateLeftButton,
                this.rotateRightButton
            });
        }

        /// <summary>
        /// Returns true unless the tutorial has locked rotation.
        /// </summary>
        public bool ShouldBlock(InputButton button)
        {
            return !ManagerBehaviour<TutorialManager>.instance.IsCameraLocked(CameraLockOptions.Rotate);
        }

        /// <summary>
        /// Snaps the camera to TargetRotation, then runs one AnimateCameraRotation step. That step
        /// ends the animation if it leaves both angles unchanged.
        /// </summary>
        public void CompleteRotationNow(Camera targetCamera)
        {
            targetCamera.transform.rotation = Quaternion.Euler(this.TargetRotation);
            this.AnimateCameraRotation(targetCamera.transform);
        }
        public void SetPitchAngles(float[] angles)
        {
            this.pitchAngles = angles;
        }

        public void SetDefaultCameraRotation(Vector3 rotation)
        {
            _defaultCameraRotation = rotation;
        }
    }
}
