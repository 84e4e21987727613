/*
 * Attaches pooled overlay icons to world objects, grouping each target's icons in one pooled
 * container under an optional per-category child canvas. Icons come from a prefab via
 * CreateAndRegisterIcon and go back through DestroyIcon with that same prefab; a container returns
 * to its pool when its last icon leaves. While the camera is locked or top-down, each frame a
 * shortcut may cycle which toggleable icon kinds are shown, and every container and icon is
 * rechecked against culling and its own flags, starting fades on change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectAutomata
{
	[SavegameManagerObject]
	public partial class ObjectIconManager : ManagerBehaviour<ObjectIconManager>, IWorldReadyListener
	{
		protected override void Awake()
		{
			base.Awake();
			if (!content)
			{
				content = GetComponent<RectTransform>();
			}
			canvas = GetComponent<Canvas>();
			_containerPool = new ObjectPool<IconContainer>(new ObjectPool<IconContainer>.Constructor(CreateNewContainer), delegate(IconContainer c)
			{
				c.transform.gameObject.SetActive(false);
				c.transform.SetParent(poolTransform);
			}, null);
			// Prewarming makes 100 icons per OverlayIcon asset and 1024 containers up front, so
			// early registrations take from the pools instead of instantiating.
			foreach (OverlayIcon prefab in GameData.instance.GetAssets<OverlayIcon>(null))
			{
				GetPool(prefab).Prewarm(100);
			}
			_containerPool.Prewarm(1024);
		}

		/// <summary>
		/// Reapplies the saved shown kinds once the world is ready; other kinds are switched off.
		/// </summary>
		public void OnWorldBecameReady(bool isLoadedFromSavegame)
		{
			foreach (IconContainer iconContainer in containersMap.Values)
			{
				foreach (IconContainer.OverlayIconEntry overlayIconEntry in iconContainer.icons)
				{
					OverlayIcon.IconType iconType = overlayIconEntry.icon.iconType;
					// The unsigned subtraction matches VehicleQueue and the two enum values right
					// after it, because lower values wrap to huge numbers; with Product these are
					// the toggleable kinds.
					if (iconType == OverlayIcon.IconType.Product || (uint)(iconType - OverlayIcon.IconType.VehicleQueue) <= 2U)
					{
						overlayIconEntry.icon.ToggleVisibility(IsIconVisible(overlayIconEntry.icon.iconType), true);
					}
					else
					{
						overlayIconEntry.icon.ToggleVisibility(false, true);
					}
				}
			}
		}

		/// <summary>
		/// Pool constructor: a bare RectTransform object under poolTransform, wrapped in a
		/// container using iconSpacing.
		/// </summary>
		private IconContainer CreateNewContainer()
		{
			RectTransform component = new GameObject("", new Type[]
			{
				typeof(RectTransform)
			}).GetComponent<RectTransform>();
			component.transform.SetParent(poolTransform);
			return new IconContainer(iconSpacing, component);
		}

		/// <summary>
		/// A null or empty category uses content itself; any other name gets a child Canvas with
		/// its own raycaster on first use, stretched over content with zero offsets and cached by
		/// name.
		/// </summary>
		private RectTransform GetContent(string type)
		{
			if (string.IsNullOrEmpty(type))
			{
				return content;
			}
            RectTransform rectTransform;
			if (!_typeContents.TryGetValue(type, out rectTransform))
			{
				GameObject gameObject = new GameObject(type + " - Content", new Type[]
				{
					typeof(Canvas),
					typeof(RoiGraphicRaycaster)
				});
				rectTransform = (RectTransform)gameObject.transform;
				rectTransform.SetParent(content);
				rectTransform.anchorMin = new Vector2(0f, 0f);
				rectTransform.anchorMax = new Vector2(1f, 1f);
				rectTransform.offsetMin = new Vector2(0f, 0f);
				rectTransform.offsetMax = new Vector2(0f, 0f);
				_typeContents.Add(type, rectTransform);
			}
			return rectTransform;
		}

		/// <summary>
		/// Deactivating the prefab during Instantiate makes the clone start inactive, so Unity
		/// defers its Awake and OnEnable until it is handed out; the prefab's own state is then
		/// restored.
		/// </summary>
		private OverlayIcon IconFactory(OverlayIcon prefab)
		{
			bool activeSelf = prefab.gameObject.activeSelf;
			prefab.gameObject.SetActive(false);
			OverlayIcon result = UnityEngine.Object.Instantiate<OverlayIcon>(prefab, poolTransform);
			prefab.gameObject.SetActive(activeSelf);
			return result;
		}

		/// <summary>
		/// One pool per prefab, created on first use. A returned icon is deactivated, moved under
		/// poolTransform keeping its world position, and has any fade completed.
		/// </summary>
		private ObjectPool<OverlayIcon> GetPool(OverlayIcon prefab)
		{
            ObjectPool<OverlayIcon> objectPool;
			if (!_iconPools.TryGetValue(prefab, out objectPool))
			{
				objectPool = new ObjectPool<OverlayIcon>(() => this.IconFactory(prefab), delegate(OverlayIcon o)
				{
					o.gameObject.SetActive(false);
					o.gameObject.transform.SetParent(poolTransform, true);
					o.FinishFade();
				}, null);
				_iconPools.Add(prefab, objectPool);
			}
			return objectPool;
		}

		/// <summary>
		/// The category matters only when the target's container is first made; later calls keep
		/// the original parent. A new container starts active only without a cull target or when
		/// CullManager reports it visible.
		/// </summary>
		private IconContainer GetContainer(GameObject target, string category = null)
		{
            IconContainer iconContainer;
			if (!containersMap.TryGetValue(target, out iconContainer))
			{
				iconContainer = _containerPool.Get();
				iconContainer.transform.SetParent(GetContent(category));
				iconContainer.Initialize(target);
				iconContainer.transform.gameObject.SetActive(iconContainer.cullTarget == null || ManagerBehaviour<CullManager>.instance.IsVisible(iconContainer.cullTarget));
				containersMap.Add(target, iconContainer);
			}
			return iconContainer;
		}

		/// <summary>
		/// A single icon with enableCulling false turns culling off for the whole container; an
		/// empty container gets true.
		/// </summary>
		private void UpdateCullingEnabled(IconContainer container)
		{
			foreach (IconContainer.OverlayIconEntry overlayIconEntry in container.icons)
			{
				if (!overlayIconEntry.icon.enableCulling)
				{
					container.cullingEnabled = false;
					return;
				}
			}
			container.cullingEnabled = true;
		}

		/// <summary>
		/// The iconInstance argument is the prefab whose pool supplies the new icon.
		/// </summary>
		public T CreateAndRegisterIcon<T>(T iconInstance, GameObject target, string category = null) where T : OverlayIcon
		{
			return this.RegisterIcon<T>(this.CreateIcon<T>(iconInstance), target, category);
		}

		private T CreateIcon<T>(T prefab) where T : OverlayIcon
		{
			return (T)((object)GetPool(prefab).Get());
		}

		/// <summary>
		/// The icon is parented and initialized before AddIcon, whose initial flag needs both
		/// container and icon to pass IsVisible; culling is then recomputed and the kind-based
		/// toggle runs last.
		/// </summary>
		private T RegisterIcon<T>(T iconInstance, GameObject target, string category = null) where T : OverlayIcon
		{
			IconContainer container = GetContainer(target, category);
			iconInstance.transform.SetParent(container.transform, true);
			iconInstance.Initialize(target);
			container.AddIcon(iconInstance, IsVisible(container) && IsVisible(iconInstance));
			UpdateCullingEnabled(container);
			OverlayIcon.IconType iconType = iconInstance.iconType;
			if (iconType == OverlayIcon.IconType.Product || (uint)(iconType - OverlayIcon.IconType.VehicleQueue) <= 2U)
			{
				iconInstance.ToggleVisibility(IsIconVisible(iconInstance.iconType), true);
			}
			else
			{
				iconInstance.ToggleVisibility(false, true);
			}
			return iconInstance;
		}

		/// <summary>
		/// The target is read before the icon goes back to the pool; a prefab other than the icon's
		/// own puts it in the wrong pool.
		/// </summary>
		public void DestroyIcon(OverlayIcon icon, OverlayIcon prefab)
		{
			GameObject target = icon.target;
			GetPool(prefab).Return(icon);
			UnregisterIcon(icon, target);
		}

		/// <summary>
		/// A target without a container only logs a warning. After the last icon leaves, the
		/// container is dropped and pooled, so a later icon for that target gets a fresh one.
		/// </summary>
		public void UnregisterIcon(OverlayIcon icon, GameObject target)
		{
            IconContainer iconContainer;
			if (!containersMap.TryGetValue(target, out iconContainer))
			{
				Debug.LogWarning("Unregistering Icon for missing target");
				return;
			}
			iconContainer.RemoveIcon(icon);
			UpdateCullingEnabled(iconContainer);
			if (iconContainer.icons.Count <= 0)
			{
				containersMap.Remove(target);
				_containerPool.Return(iconContainer);
			}
		}

		/// <summary>
		/// Sets Enabled on one target's icons of a kind, doing nothing without a container; the
		/// per-frame pass picks up the change. DisableIconsForTarget mirrors it.
		/// </summary>
		public void EnableIconsForTarget(GameObject target, OverlayIcon.IconType type)
		{
            IconContainer iconContainer;
			if (containersMap.TryGetValue(target, out iconContainer))
			{
				foreach (IconContainer.OverlayIconEntry overlayIconEntry in iconContainer.icons)
				{
					if (overlayIconEntry.icon.iconType == type)
					{
						overlayIconEntry.icon.Enabled = true;
					}
				}
			}
		}

		public void DisableIconsForTarget(GameObject target, OverlayIcon.IconType type)
		{
            IconContainer iconContainer;
			if (containersMap.TryGetValue(target, out iconContainer))
			{
				foreach (IconContainer.OverlayIconEntry overlayIconEntry in iconContainer.icons)
				{
					if (overlayIconEntry.icon.iconType == type)
					{
						overlayIconEntry.icon.Enabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Adds or removes the mapped kind without creating duplicates, then pushes the state to
		/// all toggleable icons.
		/// </summary>
		public void SetIconVisibility(OverlayIcon.IconType iconType, bool enable)
		{
			ObjectIconManager.IconType item = MapIconType(iconType);
			bool wasVisible = _currentlyVisibleIcons.Contains(item);
			if (!enable && wasVisible)
			{
				_currentlyVisibleIcons.Remove(item);
			}
			else if (enable && !wasVisible)
			{
				_currentlyVisibleIcons.Add(item);
			}
			this.UpdateIcons();
		}

		public bool IsIconVisible(OverlayIcon.IconType iconType)
		{
			return _currentlyVisibleIcons.Contains(MapIconType(iconType));
		}

		private bool IsVisible(OverlayIcon icon)
		{
			return icon.isVisible && icon.Enabled && ManagerBehaviour<CullManager>.instance.IsVisible(icon.cullGroup);
		}

		private bool IsVisible(IconContainer container)
		{
			return !container.cullingEnabled || container.cullTarget == null || ManagerBehaviour<CullManager>.instance.IsVisible(container.cullTarget);
		}

		/// <summary>
		/// The canvas is touched only when the camera mode switches between showing icons or not;
		/// while it is off, neither the shortcut nor the visibility pass runs.
		/// </summary>
		private void Update()
		{
			bool cameraShowsIcons = ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.LOCKED || ManagerBehaviour<CameraManager>.instance.activeMode.type == CameraModeType.TOPDOWN;
			if (canvas.enabled != cameraShowsIcons)
			{
				canvas.enabled = cameraShowsIcons;
			}
			if (!canvas.enabled)
			{
				return;
			}
			ManageShortcutToggle();
			ManageVisibilityUpdate();
		}

		private void ManageVisibilityUpdate()
		{
			foreach (IconContainer iconContainer in containersMap.Values)
			{
				bool containerVisible = IsVisible(iconContainer);
				if (iconContainer.transform.gameObject.activeSelf != containerVisible)
				{
					iconContainer.transform.gameObject.SetActive(containerVisible);
					// Icons in a container that reappears finish their fades at once and show
					// their end state.
					if (containerVisible)
					{
						foreach (IconContainer.OverlayIconEntry overlayIconEntry in iconContainer.icons)
						{
							overlayIconEntry.icon.FinishFade();
						}
					}
				}
				for (int i = 0; i < iconContainer.icons.Count; i++)
				{
					IconContainer.OverlayIconEntry value = iconContainer.icons[i];
					OverlayIcon icon = value.icon;
					bool iconVisible = IsVisible(icon);
					bool activeSelf = icon.gameObject.activeSelf;
					// lastIsVisible remembers the previous result so a fade starts only on a
					// change, not every frame.
					if (iconVisible != value.lastIsVisible)
					{
						value.lastIsVisible = iconVisible;
						if (iconVisible)
						{
							icon.StartFadeIn();
						}
						else
						{
							icon.StartFadeOut();
						}
						iconContainer.icons[i] = value;
					}
					bool isFading = icon.isFading;
					// A fading icon stays active so a fade-out can play before the object is
					// switched off; once the fade is over and the state flips, any leftover fading
					// type is finished.
					iconVisible |= isFading;
					if (activeSelf != iconVisible)
					{
						icon.gameObject.SetActive(iconVisible);
						if (!isFading && icon.currentFadingType != OverlayIcon.FadingType.None)
						{
							icon.FinishFade();
						}
					}
				}
			}
		}

		/// <summary>
		/// Each press advances a six-state cycle and rebuilds the shown kinds: 1 production, 2 adds
		/// efficiency, 3 adds vehicle queue, 4 vehicle queue alone, 0 and 5 nothing. From 4 a press
		/// gives 5 and clears everything; the next wraps to 0, still empty.
		/// </summary>
		private void ManageShortcutToggle()
		{
			if (InputManager.GetButtonDown(toggleProductIconsButton))
			{
				_currentCycleTroughIconsState++;
				if (_currentCycleTroughIconsState > 5)
				{
					_currentCycleTroughIconsState = 0;
				}
				_currentlyVisibleIcons.Clear();
				int currentCycleTroughIconsState = _currentCycleTroughIconsState;
				if (currentCycleTroughIconsState != 1)
				{
					if (currentCycleTroughIconsState != 2)
					{
						if (currentCycleTroughIconsState == 3)
						{
							_currentlyVisibleIcons.Add(ObjectIconManager.IconType.PRODUCTION);
							_currentlyVisibleIcons.Add(ObjectIconManager.IconType.EFFICIENCY);
							_currentlyVisibleIcons.Add(ObjectIconManager.IconType.VEHICLE_QUEUE);
						}
						else if (currentCycleTroughIconsState == 4)
						{
							_currentlyVisibleIcons.Add(ObjectIconManager.IconType.VEHICLE_QUEUE);
						}
					}
					else
					{
						_currentlyVisibleIcons.Add(ObjectIconManager.IconType.PRODUCTION);
						_currentlyVisibleIcons.Add(ObjectIconManager.IconType.EFFICIENCY);
					}
				}
				else
				{
					_currentlyVisibleIcons.Add(ObjectIconManager.IconType.PRODUCTION);
				}
				AudioEvent audioEvent = (_currentlyVisibleIcons.Count > 0) ? toggleOnProductAudioClip : toggleOffProductAudioClip;
				if (audioEvent)
				{
					SoundManager.instance.PlayOneShot(audioEvent, null, GameOptions.soundUiVolume, 0);
				}
				this.UpdateIcons();
			}
		}

		private void UpdateIcons()
		{
			foreach (IconContainer iconContainer in containersMap.Values)
			{
				foreach (IconContainer.OverlayIconEntry overlayIconEntry in iconContainer.icons)
				{
					OverlayIcon.IconType iconType = overlayIconEntry.icon.iconType;
					if (iconType == OverlayIcon.IconType.Product || (uint)(iconType - OverlayIcon.IconType.VehicleQueue) <= 2U)
					{
						overlayIconEntry.icon.isVisible = IsIconVisible(overlayIconEntry.icon.iconType);
					}
				}
			}
		}

		private ObjectIconManager.IconType MapIconType(OverlayIcon.IconType iconType)
		{
			switch (iconType)
			{
			case OverlayIcon.IconType.Product:
				return ObjectIconManager.IconType.PRODUCTION;
			case OverlayIcon.IconType.VehicleQueue:
				return ObjectIconManager.IconType.VEHICLE_QUEUE;
			case OverlayIcon.IconType.Efficiency:
				return ObjectIconManager.IconType.EFFICIENCY;
			case OverlayIcon.IconType.VehicleProduct:
				return ObjectIconManager.IconType.VAHICLE_PRODUCT;
			default:
				return ObjectIconManager.IconType.NONE;
			}
		}

		[GameDataObjectProperty(typeof(AudioEvent), null)]
		public AudioEvent toggleOffProductAudioClip;

		[GameDataObjectProperty(typeof(AudioEvent), null)]
		public AudioEvent toggleOnProductAudioClip;

		[SavegameSerialized]
		private List<ObjectIconManager.IconType> _currentlyVisibleIcons = new List<ObjectIconManager.IconType>();

		[SavegameSerialized]
		private int _currentCycleTroughIconsState = 0;

		[GameDataObjectProperty(typeof(InputButton), null)]
		public InputButton toggleProductIconsButton;

		[SerializeField]
		private int iconSpacing = 0;

		/// <summary>
		/// One container per target, added in GetContainer and removed when its last icon is
		/// unregistered.
		/// </summary>
		private Dictionary<GameObject, IconContainer> containersMap = new Dictionary<GameObject, IconContainer>();

		[SerializeField]
		private RectTransform content;

		[SerializeField]
		private Transform poolTransform;

		private Canvas canvas;

		[SerializeField]
		private int _maxUpdatesPerFrame = 128;

		private HashSet<OverlayIcon> _ignoreIcons = new HashSet<OverlayIcon>();

		private Dictionary<UnityEngine.Object, ObjectPool<OverlayIcon>> _iconPools = new Dictionary<UnityEngine.Object, ObjectPool<OverlayIcon>>();

		private ObjectPool<IconContainer> _containerPool;

		private Dictionary<string, RectTransform> _typeContents = new Dictionary<string, RectTransform>();

		/// <summary>
		/// Single-bit flags for the toggleable kinds; ALL is -1, every bit set. The shown list
		/// stores them one by one.
		/// </summary>
		[Flags]
		[Serializable]
		private enum IconType
		{
			NONE = 0,
			PRODUCTION = 1,
			VEHICLE_QUEUE = 2,
			EFFICIENCY = 4,
			VAHICLE_PRODUCT = 8,
			ALL = -1
		}
	}
}
