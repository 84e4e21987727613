/*
 * Turns four keyboard axes into a camera movement delta along the camera's side and forward
 * directions, scaled by the zoom-based speed and the frame time; it returns false with a zero
 * delta when the tutorial locks keyboard movement or no net direction is held.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class CameraKeyboardInputHandler : SpeedBasedCameraMovementInputHandler
	{
		[GameDataObjectProperty(typeof(InputButton), null)]
		public InputButton leftButton;

		[GameDataObjectProperty(typeof(InputButton), null)]
		public InputButton rightButton;

		[GameDataObjectProperty(typeof(InputButton), null)]
		public InputButton upButton;

		[GameDataObjectProperty(typeof(InputButton), null)]
		public InputButton downButton;

		public override bool GetMovementDelta(Camera targetCamera, float zoom, float speedMultiplier, out Vector3 delta)
		{
			delta = Vector3.zero;
			if (ManagerBehaviour<TutorialManager>.instance.IsCameraLocked(CameraLockOptions.MoveWithKeyboard))
			{
				return false;
			}
			float left = InputManager.GetAxisRaw(leftButton);
			float right = InputManager.GetAxisRaw(rightButton);
			float up = InputManager.GetAxisRaw(upButton);
			float down = InputManager.GetAxisRaw(downButton);
			// Opposite keys cancel: left and right both held give zero.
			float side = right - left;
			float forward = up - down;
			// Returning false here means opposing keys, or no keys, cause no movement.
			if (Mathf.Approximately(side, 0f) && Mathf.Approximately(forward, 0f))
			{
				return false;
			}
			// Normalizing keeps diagonal movement at the same speed as straight movement.
			Vector3 direction = (side * GetSideDirection(targetCamera) + forward * GetForwardDirection(targetCamera)).normalized;
			// Unscaled delta time keeps camera speed unchanged when the game's time scale is
			// changed or paused.
			delta = base.GetSpeed(zoom, speedMultiplier) * direction * Time.unscaledDeltaTime;
			return true;
		}
	}
}
