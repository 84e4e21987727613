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
			float axisRaw = InputManager.GetAxisRaw(leftButton);
			float axisRaw2 = InputManager.GetAxisRaw(rightButton);
			float axisRaw3 = InputManager.GetAxisRaw(upButton);
			float axisRaw4 = InputManager.GetAxisRaw(downButton);
			// Opposite keys cancel: left and right both held give zero.
			float num = axisRaw2 - axisRaw;
			float num2 = axisRaw3 - axisRaw4;
			if (Mathf.Approximately(num, 0f) && Mathf.Approximately(num2, 0f))
			{
				return false;
			}
			// Normalizing keeps diagonal movement at the same speed as straight movement.
			Vector3 vector = (num * GetSideDirection(targetCamera) + num2 * GetForwardDirection(targetCamera)).normalized;
			delta = base.GetSpeed(zoom, speedMultiplier) * vector * Time.unscaledDeltaTime;
			return true;
		}
	}
}
