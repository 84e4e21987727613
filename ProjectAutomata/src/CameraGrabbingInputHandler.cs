/*
 * Drag-to-pan: while the button is held, a ray from the pointer is intersected with the y = 0
 * plane. The first hit after the pointer moves becomes grabbedPosition, and each later frame
 * returns the offset from the current hit back to it. Releasing the button or missing the plane
 * ends the grab.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class CameraGrabbingInputHandler : CameraMovementInputHandler
	{
		[SerializeField]
		[GameDataObjectProperty(typeof(InputButton), null)]
		private InputButton button;

		private Vector3? grabbedPosition;

		public override bool GetMovementDelta(Camera targetCamera, float zoom, float speedMultiplier, out Vector3 delta)
		{
			bool pointerMoved = InputManager.pointerMoved;
			delta = Vector3.zero;
			if (ManagerBehaviour<TutorialManager>.instance.IsCameraLocked(CameraLockOptions.MoveWithMouse))
			{
				return false;
			}
			if (!InputManager.GetButton(button))
			{
				grabbedPosition = null;
				return false;
			}
			// A new grab cannot start over UI, but a grab that is already running keeps working
			// when the pointer passes over UI.
			if (!grabbedPosition.HasValue && Utils.IsPointerOverUI())
			{
				return false;
			}
			Ray ray = targetCamera.ScreenPointToRay(InputManager.pointerPosition);
			Plane plane = new Plane(Vector3.up, 0f);
			if (!plane.Raycast(ray, out var enter))
			{
				grabbedPosition = null;
				return false;
			}
			Vector3 point = ray.GetPoint(enter);
			if (!grabbedPosition.HasValue)
			{
				if (pointerMoved)
				{
					grabbedPosition = point;
					// The grab frame reports true with a zero delta.
					return true;
				}
			}
			else
			{
				// Pointing the delta back toward the grabbed point keeps that ground point under
				// the cursor.
				delta = grabbedPosition.Value - point;
				return true;
			}
			return false;
		}
	}
}
