/*
 * Pans the camera while the pointer stays near the edges of a UI rectangle. GetMovementDelta stops
 * early when the tutorial locks mouse movement, the app is unfocused or edge scrolling is off.
 * Otherwise GetScrollDirection maps the pointer into scrollingArea and builds a unit direction
 * from the camera's side and forward vectors for each border the pointer is within. Time at the
 * edge builds up in stayTime. Only past minStayTime does movement start, ramping through
 * speedCurve.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class CameraEdgeScrollingInputHandler : SpeedBasedCameraMovementInputHandler
	{
		[SerializeField]
		private float minStayTime = 0.05f;

		[SerializeField]
		private RectTransform scrollingArea;

		[SerializeField]
		private RectOffset border;

		[SerializeField]
		private AnimationCurve speedCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

		private float stayTime;

		private bool scrolling;

		public override bool GetMovementDelta(Camera targetCamera, float zoom, float speedMultiplier, out Vector3 delta)
		{
			delta = Vector3.zero;
			if (ManagerBehaviour<TutorialManager>.instance.IsCameraLocked(CameraLockOptions.MoveWithMouse))
			{
				return false;
			}
			if (!Application.isFocused)
			{
				return false;
			}
			if (!GameOptions.AllowEdgeScroll)
			{
				return false;
			}
			if (!GetScrollDirection(targetCamera, out var direction))
			{
				scrolling = false;
				// Leaving the border resets the delay, so each new edge visit waits minStayTime
				// again.
				stayTime = 0f;
				return false;
			}
			stayTime += Time.unscaledDeltaTime;
			if (stayTime < minStayTime)
			{
				return false;
			}
			scrolling = true;
			// Example: with minStayTime 0.05 and stayTime 0.30 the curve is sampled at 0.25, which
			// the default linear curve turns into a 0.25 speed factor.
			float scaledTime = stayTime - minStayTime;
			float distance = base.GetSpeed(zoom, speedMultiplier) * speedCurve.Evaluate(scaledTime) * GameOptions.edgeScrollingSpeed;
			delta = distance * direction.normalized * Time.unscaledDeltaTime;
			return true;
		}

		private bool GetScrollDirection(Camera targetCamera, out Vector3 direction)
		{
			direction = Vector3.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(scrollingArea, InputManager.pointerPosition, null, out var localPoint);
			Rect rect = scrollingArea.rect;
			if (!rect.Contains(localPoint))
			{
				return false;
			}
			Vector3 sideDirection = GetSideDirection(targetCamera);
			Vector3 forwardDirection = GetForwardDirection(targetCamera);
			// The else-if means that when the left and right borders overlap on a narrow rect, the
			// left border wins; the same holds for bottom over top.
			if (Mathf.Abs(localPoint.x - rect.xMin) < border.left)
			{
				direction += -1f * sideDirection;
			}
			else if (Mathf.Abs(localPoint.x - rect.xMax) < border.right)
			{
				direction += sideDirection;
			}
			if (Mathf.Abs(localPoint.y - rect.yMin) < border.bottom)
			{
				direction += -1f * forwardDirection;
			}
			else if (Mathf.Abs(localPoint.y - rect.yMax) < border.top)
			{
				direction += forwardDirection;
			}
			// A corner adds both axes, so normalizing keeps the diagonal the same speed as a
			// straight pan.
			if (direction.sqrMagnitude > 0f)
			{
				direction.Normalize();
				return true;
			}
			return false;
		}
	}
}
