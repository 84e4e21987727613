/*
 * Keeps text labels that follow world objects, each a UI object under this manager. Labels carry a
 * text getter and a type bitmask; a shortcut cycles the saved show mode through fixed
 * combinations, and each frame labels whose object was destroyed are dropped, visibility comes
 * from the mode, a frustum test and the camera mode, and visible labels refresh their text.
 * Outside the tutorial, labels stop blocking raycasts while an edit mode is active.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameManagerObject]
	public class ObjectLabelManager : ManagerBehaviour<ObjectLabelManager>, IWorldReadyListener
	{
		public void Awake()
		{
			labels = new LinkedList<ObjectLabelManager.ObjectLabel>();
		}

		protected override void OnDestroy()
		{
			// Mirrors OnWorldBecameReady, which subscribes only when the tutorial is inactive.
			if (ManagerBehaviour<TutorialManager>.instance && !ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
			{
				foreach (EditMode editMode in EditMode.editModes)
				{
					editMode.modeDisabled -= this.OnEditModeDisabled;
					editMode.modeEnabled -= this.OnEditModeEnabled;
				}
			}
			base.OnDestroy();
		}

		/// <summary>
		/// Labels ignore raycasts while an edit mode is active and block them again when it ends.
		/// </summary>
		private void OnEditModeEnabled(EditMode editMode)
		{
			SetRaycastingForAllLabels(false);
		}

		private void OnEditModeDisabled(EditMode editMode)
		{
			SetRaycastingForAllLabels(true);
		}

		/// <summary>
		/// True when the type shares a bit with the mode: REGION | SHOP against REGION |
		/// HEADQUARTER is visible.
		/// </summary>
		public bool IsVisible(ObjectLabelType labelType)
		{
			return (showMode & labelType) > ObjectLabelType.NONE;
		}

		/// <summary>
		/// Update applies the new mode to existing labels on its next frame, after seeing it differ
		/// from _lastFrame_showMode.
		/// </summary>
		public void SetShowMode(ObjectLabelType labelType, bool enable)
		{
			if (enable)
			{
				showMode |= labelType;
				return;
			}
			showMode &= ~labelType;
		}

		/// <summary>
		/// The prefab needs a TrackGameObject and a TextMeshProUGUI in its hierarchy. The text
		/// getter runs now and again each frame the label is visible; new labels go to the front of
		/// the list.
		/// </summary>
		public void CreateObjectLabel(GameObject referenceObject, Func<GameObject, string> labelTextGetter, Vector3 offset, ObjectLabelType labelType, float visibilityMaxOrthoSize = 25f, bool alwaysVisible = false, GameObject overridePrefab = null)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>((overridePrefab == null) ? objectLabelPrefab : overridePrefab, base.transform.position, base.transform.rotation);
			// These hide flags keep the label out of saved scenes and builds and stop Unity
			// unloading it as unused.
			gameObject.hideFlags = (HideFlags.DontSaveInBuild | HideFlags.DontSaveInEditor | HideFlags.DontUnloadUnusedAsset);
			gameObject.transform.SetParent(base.transform, false);
			gameObject.GetComponentInChildren<TrackGameObject>().offset = offset;
			gameObject.GetComponentInChildren<TrackGameObject>().SetTrackObject(referenceObject);
			gameObject.GetComponentInChildren<TrackGameObject>().forwardClick = true;
			gameObject.GetComponentInChildren<TrackGameObject>().absoluteMaxOrthographicSize = visibilityMaxOrthoSize;
			gameObject.transform.rotation = Quaternion.identity;
			gameObject.SetActive(alwaysVisible || IsLabelVisible(labelType));
			TextMeshProUGUI componentInChildren = gameObject.GetComponentInChildren<TextMeshProUGUI>();
			componentInChildren.text = labelTextGetter(referenceObject);
			// Labels made during the tutorial or an edit mode start without blocking raycasts.
			if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive || EditMode.IsAnyEditModeCurrentlyActive(null))
			{
				SetRaycastingForGameObject(gameObject, false);
			}
			labels.AddFirst(new ObjectLabelManager.ObjectLabel
			{
				labelTextGetter = labelTextGetter,
				referenceObject = referenceObject,
				trackObject = gameObject.GetComponentInChildren<TrackGameObject>(),
				text = componentInChildren,
				alwaysVisible = alwaysVisible,
				labelType = labelType
			});
		}

		/// <summary>
		/// Matches are gathered into a pooled list first because a linked list cannot be changed
		/// while it is enumerated.
		/// </summary>
		public void RemoveObjectLabels(GameObject referenceObject)
		{
			List<ObjectLabelManager.ObjectLabel> list = ListPool<ObjectLabelManager.ObjectLabel>.Get();
			foreach (ObjectLabelManager.ObjectLabel objectLabel in labels)
			{
				if (objectLabel.referenceObject == referenceObject)
				{
					list.Add(objectLabel);
				}
			}
			foreach (ObjectLabelManager.ObjectLabel objectLabel in list)
			{
				UnityEngine.Object.Destroy(objectLabel.trackObject.gameObject);
				labels.Remove(objectLabel);
			}
			ListPool<ObjectLabelManager.ObjectLabel>.Return(list);
		}

		private void SetRaycastingForGameObject(GameObject go, bool raycastingEnabled)
		{
			CanvasGroup canvasGroup = go.GetComponent<CanvasGroup>();
			if (!canvasGroup)
			{
				canvasGroup = go.AddComponent<CanvasGroup>();
			}
			canvasGroup.blocksRaycasts = raycastingEnabled;
		}

		private void SetRaycastingForAllLabels(bool raycastingEnabled)
		{
			foreach (ObjectLabelManager.ObjectLabel objectLabel in labels)
			{
				this.SetRaycastingForGameObject(objectLabel.trackObject.gameObject, raycastingEnabled);
			}
		}

		private bool IsLabelVisible(ObjectLabelType labelType)
		{
			return (labelType & showMode) > ObjectLabelType.NONE;
		}

		public void Update()
		{
			if (InputManager.GetButtonDown(toggleObjectLabelsButton))
			{
				// Moves to the next entry of labelShowModes, wrapping after the last; a mode not
				// in the array gives -1 and lands on NONE. REGION, at index 1, becomes REGION |
				// HEADQUARTER.
				int nextModeIndex = Array.IndexOf<ObjectLabelType>(ObjectLabelManager.labelShowModes, showMode) + 1;
				if (nextModeIndex >= ObjectLabelManager.labelShowModes.Length)
				{
					nextModeIndex = 0;
				}
				showMode = ObjectLabelManager.labelShowModes[nextModeIndex];
				ManagerBehaviourBase<EventDispatcher>._instance.DispatchEvent<ObjectLabelsModeToggledEvent>(default(ObjectLabelsModeToggledEvent));
			}
			// Purging labels of destroyed objects first lets the loops below read
			// referenceObject.transform.
			List<ObjectLabelManager.ObjectLabel> list = ListPool<ObjectLabelManager.ObjectLabel>.Get();
			foreach (ObjectLabelManager.ObjectLabel objectLabel in labels)
			{
				if (!objectLabel.referenceObject)
				{
					list.Add(objectLabel);
				}
			}
			foreach (ObjectLabelManager.ObjectLabel objectLabel in list)
			{
				if (objectLabel.trackObject)
				{
					UnityEngine.Object.Destroy(objectLabel.trackObject.gameObject);
				}
				labels.Remove(objectLabel);
			}
			ListPool<ObjectLabelManager.ObjectLabel>.Return(list);
			// On a mode change the open tooltip closes and labels are activated for the new mode.
			if (showMode != _lastFrame_showMode)
			{
				SimpleTooltip.CloseTooltip();
				_lastFrame_showMode = showMode;
				foreach (ObjectLabelManager.ObjectLabel objectLabel in labels)
				{
					bool active = IsLabelVisible(objectLabel.labelType);
					objectLabel.trackObject.gameObject.SetActive(objectLabel.alwaysVisible || active);
				}
			}
			// Only LOCKED and TOPDOWN camera modes show labels; the check is applied after
			// alwaysVisible, so it hides those too.
			bool cameraShowsLabels = ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.LOCKED || ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.TOPDOWN;
			GeometryUtility.CalculateFrustumPlanes(Camera.main, this._planes);
			foreach (ObjectLabelManager.ObjectLabel objectLabel in labels)
			{
				// Other labels need their type shown and a 10-unit cube around their object to
				// touch the main camera's frustum.
				bool visible = objectLabel.alwaysVisible || (this.IsLabelVisible(objectLabel.labelType) && GeometryUtility.TestPlanesAABB(this._planes, new Bounds(objectLabel.referenceObject.transform.position, Vector3.one * 10f)));
				visible &= cameraShowsLabels;
				if (visible)
				{
					// Text is fetched only for visible labels and also becomes the label object's
					// name.
					string text = objectLabel.labelTextGetter(objectLabel.referenceObject);
					objectLabel.trackObject.transform.name = text;
					objectLabel.text.text = text;
				}
				if (objectLabel.trackObject.gameObject.activeSelf != visible)
				{
					objectLabel.trackObject.gameObject.SetActive(visible);
				}
			}
		}

		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			if (ManagerBehaviour<TutorialManager>.instance.isTutorialActive)
			{
				return;
			}
			foreach (EditMode editMode in EditMode.editModes)
			{
				editMode.modeEnabled += this.OnEditModeEnabled;
				editMode.modeDisabled += this.OnEditModeDisabled;
			}
		}

		[Header("Configuration")]
		public GameObject objectLabelPrefab;

		[GameDataObjectProperty(typeof(InputButton), null)]
		public InputButton toggleObjectLabelsButton;

		[Header("Runtime / Initial state")]
		[SerializeField]
		[SavegameSerialized]
		private ObjectLabelType showMode;

		[SerializeField]
		private ObjectLabelType _lastFrame_showMode;

		private LinkedList<ObjectLabelManager.ObjectLabel> labels;

		private static readonly ObjectLabelType[] labelShowModes = new ObjectLabelType[]
		{
			ObjectLabelType.NONE,
			ObjectLabelType.REGION,
			ObjectLabelType.REGION | ObjectLabelType.HEADQUARTER,
			ObjectLabelType.REGION | ObjectLabelType.RESOURCE | ObjectLabelType.HEADQUARTER,
			ObjectLabelType.REGION | ObjectLabelType.BUILDING | ObjectLabelType.HEADQUARTER,
			ObjectLabelType.REGION | ObjectLabelType.HEADQUARTER | ObjectLabelType.SHOP,
			ObjectLabelType.REGION | ObjectLabelType.HEADQUARTER | ObjectLabelType.LOGISTICS
		};

		/// <summary>
		/// Reused each frame for the main camera's six frustum planes.
		/// </summary>
		private Plane[] _planes = new Plane[6];

		private class ObjectLabel
		{
			public GameObject referenceObject;

			public TrackGameObject trackObject;

			public TextMeshProUGUI text;

			public bool alwaysVisible;

			public ObjectLabelType labelType;

			public Func<GameObject, string> labelTextGetter;
		}
	}
}
