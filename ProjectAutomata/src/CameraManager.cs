/*
 * Owns the scene camera and switches among locked, flyby and top-down modes, which are registered
 * in Awake with locked active first. Each frame, once a local player exists, Update works out
 * whether input is free, handles the mode toggle keys, lets the active mode move the camera and
 * polls the saved-position hotkeys. It then pushes the mode's rendering settings and the game
 * options onto the camera, shadows, HBAO and post-processing. LookAt, Follow, Shake and the
 * savegame calls forward to the active mode. On a fresh world it centers on the most populous
 * settlement.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[SavegameManagerObject]
	public class CameraManager : ManagerBehaviour<CameraManager>, ICameraMovement, IWorldReadyListener
	{
		[SerializeField]
		private Camera _targetCamera;

		[SerializeField]
		[FormerlySerializedAs("techTreeUI")]
		private GameObject _techTreeUI;

		[SerializeField]
		private PostProcessVolume _postProcessingVolume;

		[SerializeField]
		private PostProcessVolume _overridePostProcessingVolume;

		[SerializeField]
		private PostProcessLayer _postProcessingLayer;

		[SerializeField]
		private HBAO _hbao;

		[SerializeField]
		[GameDataObjectProperty(typeof(InputButton), null)]
		private InputButton _toggleFlyby;

		[SerializeField]
		[GameDataObjectProperty(typeof(InputButton), null)]
		private InputButton _toggleTopDown;

		/// <summary>
		/// Filled in Awake; GetCameraMode throws KeyNotFoundException for any type not added there.
		/// </summary>
		private readonly IDictionary<CameraModeType, CameraMode> _cameraModesByType = new Dictionary<CameraModeType, CameraMode>();

		[SerializeField]
		private CameraMode _lockedMode;

		[SerializeField]
		private float[] _sharpnessIntensity;

		[SerializeField]
		private CameraMode _flybyMode;

		[SerializeField]
		private TopDownCameraMode _topDownMode;

		[SerializeField]
		private float[] tiltShiftDistanceValues;

		[SerializeField]
		private float[] tiltShiftStrengthValues;

		[SavegameSerialized]
		private CameraSavedPositions _savedPositions = new CameraSavedPositions();

		public Camera targetCamera => _targetCamera;

		public CameraMode activeMode
		{
			get;
			private set;
		}

		public void ActivateMode(CameraModeType mode)
		{
			// With no mode active yet, the requested type also serves as the previous type passed
			// to OnModeActivated.
			CameraModeType previousType = mode;
			GameObject followedObject = null;
			if (activeMode)
			{
				if (activeMode.type == mode)
				{
					return;
				}
				// The old mode's followed object is carried over, so the new mode keeps tracking
				// the same target.
				followedObject = activeMode.GetFollowedGameObject();
				activeMode.OnModeDeactivated(_targetCamera);
				previousType = activeMode.type;
			}
			activeMode = GetCameraMode(mode);
			if (activeMode)
			{
				activeMode.OnModeActivated(_targetCamera, previousType);
				if (followedObject)
				{
					activeMode.Follow(followedObject);
				}
			}
		}

		public CameraMode GetCameraMode(CameraModeType mode)
		{
			return _cameraModesByType[mode];
		}

		public T GetCameraMode<T>(CameraModeType mode) where T : CameraMode
		{
			// Casting through object means a wrong T throws InvalidCastException rather than
			// returning null.
			return (T)(object)GetCameraMode(mode);
		}

		public SavegameCameraData GetSavegameData()
		{
			return activeMode.GetSavegameData(_targetCamera);
		}

		public void ApplySavegameData(SavegameCameraData savegameCameraData)
		{
			// The saved mode is activated first so the data goes to the mode that produced it.
			ActivateMode(savegameCameraData.mode);
			activeMode.ApplySavegameData(savegameCameraData, _targetCamera);
		}

		public void OverridePostprocessing(PostProcessProfile profile)
		{
			_overridePostProcessingVolume.sharedProfile = profile;
		}

		private void SetEffectEnabled<T>(PostProcessProfile profile, bool enabled) where T : PostProcessEffectSettings
		{
			T setting = profile.GetSetting<T>();
			if ((Object)setting != (Object)null)
			{
				setting.enabled.Override(enabled);
			}
		}

		private void UpdateRenderingSettings()
		{
			// The mode starts from these defaults and overwrites them through ref; values it
			// leaves unset, such as near, far and FOV, keep their default values.
			RenderingSettings outSettings = GetDefaultRenderingSettings();
			activeMode.GetRenderingSettings(targetCamera, ref outSettings);
			targetCamera.nearClipPlane = outSettings.cameraNear;
			targetCamera.farClipPlane = outSettings.cameraFar;
			targetCamera.fieldOfView = outSettings.cameraFov;
			if (outSettings.shadowsEnabled)
			{
				// The player's shadow quality applies only while the mode allows shadows;
				// otherwise shadows are forced off whatever the option says.
				QualitySettings.shadows = GameOptions.shadowQualityUnitySetting;
				QualitySettings.shadowDistance = outSettings.shadowDistance;
			}
			else
			{
				QualitySettings.shadows = ShadowQuality.Disable;
			}
			_hbao.aoSettings = outSettings.hbaoAoSettings;
			PostProcessProfile postProcessingProfile = activeMode.GetPostProcessingProfile();
			DepthOfField setting = postProcessingProfile.GetSetting<DepthOfField>();
			if (setting != null)
			{
				setting.aperture.Override(outSettings.depthOfFieldAperture);
				setting.focusDistance.Override(outSettings.depthOfFieldDistance);
			}
			// Option toggles run after the mode's values are applied, so a disabled option wins
			// over the mode's profile.
			SetEffectEnabled<DepthOfField>(postProcessingProfile, GameOptions.depthOfField);
			SetEffectEnabled<Bloom>(postProcessingProfile, GameOptions.bloomSetting == OnOffSetting.ON);
			SetEffectEnabled<Vignette>(postProcessingProfile, GameOptions.vignetteSetting == OnOffSetting.ON);
			_hbao.enabled = GameOptions.ambientOcclusionSetting == OnOffSetting.ON;
			switch (GameOptions.aaSetting)
			{
			case AntiAliasingSetting.FXAA:
				_postProcessingLayer.antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
				break;
			case AntiAliasingSetting.TAA:
				_postProcessingLayer.antialiasingMode = PostProcessLayer.Antialiasing.TemporalAntialiasing;
				break;
			default:
				_postProcessingLayer.antialiasingMode = PostProcessLayer.Antialiasing.None;
				break;
			}
			if (postProcessingProfile.HasSettings<Sharpen>())
			{
				Sharpen sharpen = postProcessingProfile.GetSetting<Sharpen>();
				if (sharpen)
				{
					if (GameOptions.sharpenAmount == SharpenAmount.None)
					{
						sharpen.enabled.Override(false);
					}
					else
					{
						sharpen.enabled.Override(true);
						// None is handled above, so the array is indexed by the amount's integer
						// value minus one; for example, value 2 reads element 1.
						sharpen.intensity.Override(_sharpnessIntensity[(int)(GameOptions.sharpenAmount - 1)]);
					}
				}
			}
			if (postProcessingProfile.HasSettings<TiltShift>())
			{
				TiltShift tiltShift = postProcessingProfile.GetSetting<TiltShift>();
				// Both tilt-shift options index their arrays directly by enum value, so each array
				// needs an entry for every option value.
				tiltShift.kernelSize.Override(tiltShiftDistanceValues[(int)GameOptions.tiltShiftDistance]);
				tiltShift.blurDistanceMultiplier.Override(tiltShiftStrengthValues[(int)GameOptions.tiltShiftStrength]);
			}
			// The profile is assigned only after all overrides on it are done.
			_postProcessingVolume.profile = postProcessingProfile;
		}

		private RenderingSettings GetDefaultRenderingSettings()
		{
			float depthOfFieldAperture = 0f;
			// Fallbacks used when the mode's profile has no depth-of-field setting.
			float depthOfFieldDistance = 50f;
			DepthOfField setting = activeMode.GetPostProcessingProfile().GetSetting<DepthOfField>();
			if (setting != null)
			{
				depthOfFieldAperture = setting.aperture.GetValue<float>();
				depthOfFieldDistance = setting.focusDistance.GetValue<float>();
			}
			RenderingSettings result = default(RenderingSettings);
			result.hbaoAoSettings = _hbao.aoSettings;
			result.depthOfFieldAperture = depthOfFieldAperture;
			result.depthOfFieldDistance = depthOfFieldDistance;
			return result;
		}

		private void Update()
		{
			if (Player.localPlayerExists)
			{
				// Camera input is off while input is locked, text is being typed, the main menu is
				// shown or the tech tree UI is active; the mode still updates with the flag.
				bool inputEnabled = !InputManager.IsInputLocked && !Utils.IsInputtingTextToUI() && !MainMenu.IsShown && !_techTreeUI.activeInHierarchy;
				HandleCameraModeToggle(inputEnabled);
				activeMode.UpdateCamera(_targetCamera, inputEnabled);
				_savedPositions.Update(this);
				UpdateRenderingSettings();
			}
		}

		private void HandleCameraModeToggle(bool inputEnabled)
		{
			// Each key toggles between LOCKED and its own mode and does nothing from the other
			// mode. If both keys are pressed in LOCKED, flyby activates and the top-down check
			// then sees FLYBY and does nothing.
			if (!inputEnabled || !ManagerBehaviour<TutorialManager>.instance.CanToggleCameraMode())
			{
				return;
			}
			if (InputManager.GetButtonDown(_toggleFlyby))
			{
				switch (activeMode.type)
				{
				case CameraModeType.LOCKED:
					ActivateMode(CameraModeType.FLYBY);
					break;
				case CameraModeType.FLYBY:
					ActivateMode(CameraModeType.LOCKED);
					break;
				}
			}
			if (!InputManager.GetButtonDown(_toggleTopDown))
			{
				return;
			}
			switch (activeMode.type)
			{
			case CameraModeType.LOCKED:
				ActivateMode(CameraModeType.TOPDOWN);
				break;
			case CameraModeType.TOPDOWN:
				ActivateMode(CameraModeType.LOCKED);
				break;
			}
		}

		protected override void OnDestroy()
		{
			if (activeMode)
			{
				// Gives the active mode its deactivation call before the manager goes away.
				activeMode.OnModeDeactivated(_targetCamera);
			}
			base.OnDestroy();
		}

		protected override void Awake()
		{
			base.Awake();
			_targetCamera.opaqueSortMode = OpaqueSortMode.NoDistanceSort;
			_cameraModesByType[CameraModeType.LOCKED] = _lockedMode;
			_cameraModesByType[CameraModeType.FLYBY] = _flybyMode;
			_cameraModesByType[CameraModeType.TOPDOWN] = _topDownMode;
			// Must follow the dictionary fill, since ActivateMode looks the mode up there.
			ActivateMode(CameraModeType.LOCKED);
		}

		public GameObject followingObject => activeMode.followingObject;

		public void Shake(Vector2 intensity)
		{
			activeMode.Shake(intensity);
		}

		public void LookAt(int tile, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f)
		{
			activeMode.LookAt(tile, movementType, speed);
		}

		public void LookAt(Vector3 position, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f)
		{
			activeMode.LookAt(position, movementType, speed);
		}

		public void LookAt(Building building, LookAtMovementType movementType = LookAtMovementType.IMMEDIATE, float speed = 1f)
		{
			activeMode.LookAt(building, movementType, speed);
		}

		public void Follow(GameObject target)
		{
			activeMode.Follow(target);
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			if (!isLoadedFromSavegame)
			{
				SettlementBase mostPopulous = null;
				// Starting at int.MinValue lets any settlement be chosen, even at population 0;
				// ties keep the first one found.
				int highestPopulation = int.MinValue;
				foreach (SettlementBase settlement in ManagerBehaviour<SettlementManager>.instance.settlements)
				{
					if (settlement.population > highestPopulation)
					{
						mostPopulous = settlement;
						highestPopulation = settlement.population;
					}
				}
				if (mostPopulous)
				{
					LookAt(mostPopulous.region.center, LookAtMovementType.IMMEDIATE);
				}
				else
				{
					// With no settlements, looks at the map center; for example, World.Size 512
					// gives (256, 0, 256).
					LookAt(0.5f * new Vector3(World.Size, 0f, World.Size), LookAtMovementType.IMMEDIATE);
				}
			}
		}
	}
}
