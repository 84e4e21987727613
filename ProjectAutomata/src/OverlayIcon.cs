/*
 * An overlay icon tied to a target object, whose visibility is a flag rather than the GameObject's
 * active state. Both visibility and Enabled changes raise OnVisibilityChanged, so a container can
 * redo its layout. Its size is captured once in Awake for that layout, and its tracker offset is
 * forwarded to the TrackGameObject. StartFadeIn and StartFadeOut begin a scale animation that
 * Update drives on unscaled time until FinishFade snaps the final scale.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectAutomata
{
	[System.Serializable]
	public class OverlayIcon : TargetedUIElement
	{
		public enum FadingType : byte
		{
			None,
			FadingIn,
			FadingOut
		}

		public enum IconType
		{
			Notification,
			Product,
			Settlement,
			Transport,
			VehicleQueue,
			Efficiency,
			VehicleProduct
		}

		protected GameObject _target;

		protected bool _isEnabled = true;

		protected bool _isVisible;

		[SerializeField]
		private int _uiOrder;

		[SerializeField]
		protected IconType _iconType;

		[SerializeField]
		protected SVGImporter.SVGImage _iconBackground;

		[SerializeField]
		protected SVGImporter.SVGImage _icon;

		[SerializeField]
		protected TrackGameObject _tracker;

		[SerializeField]
		protected Vector3 _worldSpaceOffset;

		[SerializeField]
		protected bool _ignoreLayout;

		[SerializeField]
		protected CullGroupDefinition _cullGroup;

		public bool lockOffset;

		[SerializeField]
		private float easeTime = 0.5f;

		protected float _fadingTime;

		protected float _fadingDuration;

		protected FadingType _fadingType;

		public bool isFading => _fadingTime > Time.unscaledTime;

		public FadingType currentFadingType => _fadingType;

		public bool enableCulling => !_tracker.keepWithinScreen;

		public SVGImporter.SVGAsset Icon => _icon.vectorGraphics;

		public CullGroupDefinition cullGroup => _cullGroup;

		public virtual int priority => 0;

		public int uiOrder => _uiOrder;

		public bool keepWithinScreen => _tracker.keepWithinScreen;

		public Vector3 trackerOffset
		{
			get
			{
				return _tracker.offset;
			}
			set
			{
				_tracker.offset = value;
			}
		}

		/// <summary>
		/// Set from the RectTransform's sizeDelta in Awake; the icon container uses it as this
		/// icon's cell size.
		/// </summary>
		public Vector2 originalSize { get; private set; }

		public IconType iconType => _iconType;

		public override GameObject target => _target;

		public override bool isVisible
		{
			get
			{
				return _isVisible;
			}
			set
			{
				// Unlike the base class, the GameObject stays active here, and only the flag and
				// the event change.
				if (isVisible != value)
				{
					ToggleVisibility(value, false);
				}
			}
		}

		public bool Enabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				if (_isEnabled != value)
				{
					_isEnabled = value;
					// Listeners receive the visibility flag, not the new Enabled value, so they
					// must read Enabled themselves.
					OnVisibilityChanged.Invoke(_isVisible);
				}
			}
		}

		public bool ignoreLayout => _ignoreLayout;

		private void Awake()
		{
			originalSize = GetComponent<RectTransform>().sizeDelta;
		}

		public override void Initialize(GameObject targetObject)
		{
			_target = targetObject;
			_tracker.SetTrackObject(targetObject);
		}

		public void ToggleVisibility(bool isVisible, bool immediate)
		{
			if (_isVisible != isVisible)
			{
				_isVisible = isVisible;
				OnVisibilityChanged.Invoke(_isVisible);
			}
		}

		public void StartFadeOut()
		{
			if (!(easeTime <= 0f))
			{
				// With the default easeTime of 0.5, the duration falls between 0.35 and 0.65
				// seconds. An easeTime of zero or less starts no fade.
				_fadingDuration = easeTime * Random.Range(0.7f, 1.3f);
				_fadingTime = Time.unscaledTime + _fadingDuration;
				_fadingType = FadingType.FadingOut;
				base.transform.localScale = Vector3.one;
			}
		}

		public void StartFadeIn()
		{
			if (!(easeTime <= 0f))
			{
				_fadingDuration = easeTime * Random.Range(0.7f, 1.3f);
				_fadingTime = Time.unscaledTime + _fadingDuration;
				_fadingType = FadingType.FadingIn;
				base.transform.localScale = Vector3.zero;
			}
		}

		public void FinishFade()
		{
			if (_fadingType == FadingType.FadingIn)
			{
				base.transform.localScale = Vector3.one;
			}
			else if (_fadingType == FadingType.FadingOut)
			{
				base.transform.localScale = Vector3.zero;
			}
			_fadingTime = 0f;
			_fadingType = FadingType.None;
		}

		protected virtual void Update()
		{
			if (_fadingTime > Time.unscaledTime)
			{
				float time = Mathf.Max(_fadingTime - Time.unscaledTime, 0f);
				// A fade-in passes elapsed/duration and a fade-out passes remaining/duration. For
				// a 0.5 s fade at 0.2 s in, a fade-in passes 0.4 and a fade-out passes 0.6.
				float scale = EasingHelper.ElasticEaseOut(((_fadingType == FadingType.FadingIn) ? (_fadingDuration - time) : time) / _fadingDuration);
				base.transform.localScale = Vector3.one * scale;
			}
			else if (_fadingType != FadingType.None)
			{
				FinishFade();
			}
		}

		public void ForceUpdatePosition()
		{
		}
	}
}
