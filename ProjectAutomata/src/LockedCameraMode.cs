/*
 * Camera mode that keeps the camera looking at a target point at water level, at a distance set by
 * the zoom controller. Movement, rotation and zoom are delegated to separate controller
 * components. On activation it applies shadow settings and either snaps or animates into place;
 * while an animated transition runs, UpdateCamera does nothing. Each update applies input
 * (movement, then rotation, then zoom), advances a spring-based shake, and places the camera
 * behind the target along its forward axis, plus the shake offset. It also derives clip planes,
 * shadow distance and ambient occlusion radius from the current view and zoom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class LockedCameraMode : CameraMode
	{
		[Header("Controllers")]
		[SerializeField]
		public CameraRotationController rotationController;

		/// <summary>
		/// Pitch angles handed to the rotation controller each time the mode is activated.
		/// </summary>
		[SerializeField]
		private float[] angles;

		[SerializeField]
		private CameraZoomController zoomController;

		[SerializeField]
		private CameraMovementController movementController;

		[SerializeField]
		private ShadowProjection _shadowProjection;

		/// <summary>
		/// Applied to QualitySettings together with the shadow projection when the mode activates.
		/// </summary>
		[SerializeField]
		private int _shadowCascades;

		public Vector3 targetPosition
		{
			get
			{
				return movementController.targetPosition;
			}
		}

		public float normalizedZoom
		{
			get
			{
				return zoomController.normalizedZoom;
			}
			set
			{
				zoomController.normalizedZoom = value;
			}
		}

		[SerializeField]
		private float transitionTime = 1f;

		[Header("Camera")]
		[SerializeField]
		private float _fov = 2f;

		[SerializeField]
		private Vector3 _defaultRotation = new Vector3(0f, 45f, 0f);

		[Header("HBAO")]
		[SerializeField]
		private float _hbaoMinRadius = 0.2f;

		[SerializeField]
		private float _hbaoMaxRadius = 1.25f;

		[Header("Clipping")]
		[SerializeField]
		private float _clippingPadding = 25f;

		[SerializeField]
		public float shakeDamping = 0.5f;

		[SerializeField]
		public float shakeStiffness = 10f;

		[SerializeField]
		public float shakeStrengthMin = 10f;

		[SerializeField]
		public float shakeStrengthMax = 10f;

		/// <summary>
		/// Heights of two horizontal planes that bound the scene; clip distances come from where
		/// the viewport corner rays hit them.
		/// </summary>
		[SerializeField]
		private float _clippingBottom = -100f;

		[SerializeField]
		private float _clippingTop = 100f;

		/// <summary>
		/// Allowed range for the near distance; x also serves as the camera's near plane while the
		/// corner rays are cast.
		/// </summary>
		[SerializeField]
		private Vector2 _nearClamp = new Vector2(0.5f, 100000f);

		/// <summary>
		/// Allowed range for the far distance; y also serves as the camera's far plane while the
		/// corner rays are cast.
		/// </summary>
		[SerializeField]
		private Vector2 _farClamp = new Vector2(0.5f, 100000f);

		/// <summary>
		/// Fixed step, in seconds of unscaled time, at which the shake spring is advanced.
		/// </summary>
		private const float updateInterval = 0.02f;

		private Plane _topPlane;

		private Plane _bottomPlane;

		private readonly Ray[] _viewportCornerRays = new Ray[4];

		private readonly float[] _bottomPlaneHitDistances = new float[4];

		private readonly float[] _topPlaneHitDistances = new float[4];

		private bool transitioning;

		private bool _forceUpdate;

		/// <summary>
		/// The shake offset along the camera's right and up axes, together with its velocity.
		/// </summary>
		private Vector2 shakeState;

		private Vector2 shakeVelocity;

		/// <summary>
		/// Unscaled time not yet consumed by whole shake steps.
		/// </summary>
		private float time;

		public float zoom
		{
			get
			{
				return zoomController.zoom;
			}
			set
			{
				// Setting zoom forces the level through the zoom controller, whereas
				// normalizedZoom assigns the controller's property directly.
				zoomController.ForceZoomLevel(value);
			}
		}

		public float shakeStrength
		{
			get
			{
				// With a min of 10, a max of 20 and a normalized zoom of 0.5, the strength is 15.
				return Mathf.Lerp(shakeStrengthMin, shakeStrengthMax, normalizedZoom);
			}
		}

		/// <summary>
		/// Snaps to the water-level point directly below the camera's current position, then
		/// applies the controller's target rotation, mid zoom and the mode's field of view.
		/// </summary>
		protected void InstantTransition(Camera targetCamera)
		{
			Vector3 worldPosition = targetCamera.transform.position;
			worldPosition.y = ManagerBehaviour<ProjectAutomata.World>.instance.water.waterLevel;
			LookAt(worldPosition);
			targetCamera.transform.eulerAngles = rotationController.TargetRotation;
			zoomController.normalizedZoom = 0.5f;
			targetCamera.fieldOfView = _fov;
		}

		protected void AnimatedTransition(Camera targetCamera)
		{
			StopAllCoroutines();
			StartCoroutine(AnimatedTransitionRoutine(targetCamera));
		}

		protected IEnumerator AnimatedTransitionRoutine(Camera targetCamera)
		{
			transitioning = true;
			// The look-at target becomes the point where the current view ray meets the water, so
			// the blend starts from what is already on screen.
			Vector3 targetPosition = GetTargetPosition(targetCamera);
			LookAt(targetPosition);
			Quaternion defaultRotation = Quaternion.Euler(rotationController.TargetRotation);
			Quaternion startRotation = targetCamera.transform.localRotation;
			float startFov = targetCamera.fieldOfView;
			float timer = transitionTime;
			// Uses unscaled time so the transition still runs while the game is paused or slowed.
			// With transitionTime 1 and a frame of 0.25 s, t goes 0.25, 0.5, 0.75, 1.
			while (timer > 0f)
			{
				timer -= Time.unscaledDeltaTime;
				float t = 1f - timer / transitionTime;
				targetCamera.transform.localRotation = Quaternion.Lerp(startRotation, defaultRotation, t);
				targetCamera.fieldOfView = Mathf.Lerp(startFov, _fov, t);
				// Position is recomputed every frame from the new forward vector, which keeps the
				// target centred while the camera rotates.
				targetCamera.transform.position = targetPosition - targetCamera.transform.forward * zoomController.zoom;
				yield return null;
			}
			transitioning = false;
		}

		private void UpdateShaking()
		{
			// Runs one spring step per whole updateInterval of elapsed time and keeps the
			// remainder. For example, 0.05 s elapsed gives two steps and carries 0.01 s over.
			for (time += Time.unscaledDeltaTime; time >= updateInterval; time -= updateInterval)
			{
				_UpdateShaking();
			}
		}

		private void _UpdateShaking()
		{
			// The spring pulls toward zero: velocity gains -state times stiffness, is then scaled
			// by damping, and the state advances by velocity times fixedDeltaTime.
			shakeVelocity += Vector2.Scale(-shakeState, Vector2.one * shakeStiffness);
			shakeVelocity = Vector2.Scale(shakeVelocity, Vector2.one * shakeDamping);
			shakeState += shakeVelocity * Time.fixedDeltaTime;
		}

		private Vector3 GetDefaultRotation()
		{
			return _defaultRotation;
		}

		/// <summary>
		/// Casts the camera's forward ray onto the water plane. Height 100 above the water looking
		/// 45 degrees down gives downDot about 0.707 and a distance of about 141. A camera facing level
		/// gives downDot 0 and divides by zero.
		/// </summary>
		private Vector3 GetTargetPosition(Camera targetCamera)
		{
			float value = targetCamera.transform.position.y - ManagerBehaviour<ProjectAutomata.World>.instance.water.waterLevel;
			float downDot = Vector3.Dot(Vector3.down, targetCamera.transform.forward);
			return targetCamera.transform.position + targetCamera.transform.forward * (value / downDot);
		}

		/// <summary>
		/// Finds near and far distances that enclose the band between the bottom and top planes as
		/// seen through the four viewport corners.
		/// </summary>
		private void GetCameraClippingPlanes(Camera targetCamera, out float near, out float far)
		{
			// Rays from ViewportPointToRay start on the near plane, so both planes are first set
			// to their widest values.
			targetCamera.nearClipPlane = _nearClamp.x;
			targetCamera.farClipPlane = _farClamp.y;
			_viewportCornerRays[0] = targetCamera.ViewportPointToRay(new Vector3(0f, 0f, 0f));
			_viewportCornerRays[1] = targetCamera.ViewportPointToRay(new Vector3(1f, 0f, 0f));
			_viewportCornerRays[2] = targetCamera.ViewportPointToRay(new Vector3(0f, 1f, 0f));
			_viewportCornerRays[3] = targetCamera.ViewportPointToRay(new Vector3(1f, 1f, 0f));
			for (int i = 0; i < _viewportCornerRays.Length; i++)
			{
				Ray ray = _viewportCornerRays[i];
				// The Raycast return value is ignored; only the distance written to the out
				// parameter is used.
				_bottomPlane.Raycast(ray, out _bottomPlaneHitDistances[i]);
				_topPlane.Raycast(ray, out _topPlaneHitDistances[i]);
			}
			float nearest = float.MaxValue;
			float farthest = float.MinValue;
			// The nearest top-plane hit sets the near distance, and the farthest bottom-plane hit
			// sets the far distance.
			for (int j = 0; j < _topPlaneHitDistances.Length; j++)
			{
				if (nearest > _topPlaneHitDistances[j])
				{
					nearest = _topPlaneHitDistances[j];
				}
			}
			for (int k = 0; k < _bottomPlaneHitDistances.Length; k++)
			{
				if (farthest < _bottomPlaneHitDistances[k])
				{
					farthest = _bottomPlaneHitDistances[k];
				}
			}
			// For example, a nearest hit at 80 with padding 25 gives a near distance of 55, which
			// lies inside the default 0.5 to 100000 range.
			near = Mathf.Clamp(nearest - _clippingPadding, _nearClamp.x, _nearClamp.y);
			far = Mathf.Clamp(farthest + _clippingPadding, _farClamp.x, _farClamp.y);
		}

		private void Awake()
		{
			// The plane heights are read only here, so changing the clipping fields later has no
			// effect on these planes.
			_bottomPlane = new Plane(Vector3.up, Vector3.up * _clippingBottom);
			_topPlane = new Plane(Vector3.up, Vector3.up * _clippingTop);
		}

		public override GameObject followingObject
		{
			get
			{
				return movementController.targetObject ? movementController.targetObject.gameObject : null;
			}
		}

		public override void Shake(Vector2 intensity)
		{
			// Adds an impulse to the shake velocity, scaled by the zoom-dependent strength; the
			// spring then decays it over the following steps.
			shakeVelocity += intensity * shakeStrength;
		}

		public override void OnModeActivated(Camera targetCamera, CameraModeType previousMode)
		{
			base.OnModeActivated(targetCamera, previousMode);
			QualitySettings.shadowProjection = _shadowProjection;
			QualitySettings.shadowCascades = _shadowCascades;
			rotationController.SetDefaultCameraRotation(GetDefaultRotation());
			rotationController.SetPitchAngles(angles);
			Debug.Log("Activating mode: " + type);
			// Arriving from flyby, or interrupting a running transition, snaps instantly; any
			// other case animates.
			if (previousMode == CameraModeType.FLYBY || transitioning)
			{
				StopAllCoroutines();
				transitioning = false;
				InstantTransition(targetCamera);
			}
			else
			{
				AnimatedTransition(targetCamera);
			}
			// These registrations are undone in OnModeDeactivated.
			zoomController.RegisterInputBlockers();
			rotationController.RegisterInputBlockers();
		}

		public override void OnModeDeactivated(Camera targetCamera)
		{
			StopAllCoroutines();
			transitioning = false;
			zoomController.UnregisterInputBlockers();
			rotationController.UnregisterInputBlockers();
		}

		public override void UpdateCamera(Camera targetCamera, bool inputEnabled)
		{
			// While the transition coroutine runs, it owns the camera transform.
			if (transitioning)
			{
				return;
			}
			if (inputEnabled)
			{
				movementController.UpdateCamera(targetCamera);
				// A pending forced update, or a frame in which the camera moved, finishes rotation
				// at once; otherwise rotation animates.
				if (_forceUpdate)
				{
					_forceUpdate = false;
					rotationController.CompleteRotationNow(targetCamera);
				}
				else if (!movementController.cameraMoved)
				{
					rotationController.UpdateCamera(targetCamera);
				}
				else
				{
					rotationController.CompleteRotationNow(targetCamera);
				}
				// Zoom input is processed only in frames where the camera did not rotate.
				if (!rotationController.cameraRotated)
				{
					zoomController.UpdateCamera(targetCamera);
				}
			}
			// Shake and positioning still run when input is disabled.
			UpdateShaking();
			Vector3 targetPosition = movementController.targetPosition;
			targetPosition.y = ManagerBehaviour<ProjectAutomata.World>.instance.water.waterLevel;
			Vector3 shakeOffset = base.transform.right * shakeState.x + base.transform.up * shakeState.y;
			// The camera sits zoom units back from the water-level target along its forward axis.
			// Facing about 0.707 downward with zoom 100 puts it roughly 70.7 above the water.
			targetCamera.transform.position = targetPosition - targetCamera.transform.forward * zoomController.zoom + shakeOffset;
		}

		public override SavegameCameraData GetSavegameData(Camera targetCamera)
		{
			// Stores the look-at point rather than the camera position; ApplySavegameData rebuilds
			// the view from this point, the rotation and the normalized zoom.
			return new SavegameCameraData
			{
				position = movementController.targetPosition,
				rotation = targetCamera.transform.rotation,
				zoom = zoomController.normalizedZoom,
				mode = CameraModeType.LOCKED
			};
		}

		public override void ApplySavegameData(SavegameCameraData savegameCameraData, Camera targetCamera)
		{
			LookAt(savegameCameraData.position);
			targetCamera.transform.rotation = savegameCameraData.rotation;
			zoomController.normalizedZoom = savegameCameraData.zoom;
		}

		public override void LookAt(int tile, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f)
		{
			movementController.LookAt(tile, movementType, speed);
		}

		public override void LookAt(Vector3 position, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f)
		{
			movementController.LookAt(position, movementType, speed);
		}

		public override void LookAt(Building building, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f)
		{
			movementController.LookAt(building, movementType, speed);
		}

		public override void Follow(GameObject target)
		{
			movementController.Follow(target);
		}

		public override void GetRenderingSettings(Camera targetCamera, ref RenderingSettings settings)
		{
			// Computing the clip distances also resets the camera's own planes, and the final
			// values are then reported through settings.
			GetCameraClippingPlanes(targetCamera, out var near, out var far);
			HBAO_Core.AOSettings value = settings.hbaoAoSettings;
			// With the default radii, a normalized zoom of 0.5 gives an HBAO radius of 0.725.
			value.radius = Mathf.Lerp(_hbaoMinRadius, _hbaoMaxRadius, normalizedZoom);
			// Picks a zoom level between min and max zoom. For a zoom range of 10 to 110 with
			// shadowDistance 0.5, shadowZoom is 60, and shadows switch off once zoom reaches 60 or
			// more.
			float shadowZoom = zoomController.minZoom + GameOptions.shadowDistance * (zoomController.maxZoom - zoomController.minZoom);
			settings.cameraNear = near;
			settings.cameraFar = far;
			settings.cameraFov = _fov;
			settings.shadowsEnabled = zoom < shadowZoom;
			settings.shadowDistance = shadowZoom;
			settings.hbaoAoSettings = value;
		}

		public override GameObject GetFollowedGameObject()
		{
			return movementController.targetObject?.gameObject;
		}

		public override Vector3 GetLookAtPosition()
		{
			return targetPosition;
		}
	}
}
