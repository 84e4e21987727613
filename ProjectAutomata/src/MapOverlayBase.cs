/*
 * Base for map overlays that fade in and out over _fadeDuration seconds of unscaled time. Show and
 * Hide set _fadeTime to 1 and fire OnFadeStarted. Update then counts _fadeTime down to 0, handing
 * subclasses a fade value through FadeUpdate that rises from 0 to 1 on fade-in and falls from 1 to
 * 0 on fade-out; at 0 it clears the fade state and calls OnFadeFinished. Whether the overlay
 * counts as visible is decided by MapOverlayManager, not by the fade.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[LocalizedType]
	public class MapOverlayBase : MonoBehaviour, IMapOverlay
	{
		protected enum FadeType
		{
			None,
			FadingIn,
			FadingOut
		}
		
		[NonLocalizedField]
		public string overlayId;
		public string _displayName;
		
		[GameDataObjectProperty(typeof(InputButton))]
		[SerializeField] protected InputButton _toggleButton;
		[SerializeField] private float _fadeDuration = 0.3f;
		
		private float _fadeTime;
		private FadeType _fadeType;

		public string id => overlayId;
		public string displayName => _displayName;
		public InputButton toggleButton => _toggleButton;
		public virtual bool isLocked { get; protected set; }
		public bool isFading => _fadeType != FadeType.None;
		public bool isVisible => ManagerBehaviour<MapOverlayManager>.instance.IsOverlayVisible(this);

		public virtual void Initialize()
		{
		}

		public void Show()
		{
			_fadeType = FadeType.FadingIn;
			_fadeTime = 1f;
			OnFadeStarted(FadeType.FadingIn);
		}

		public void Hide()
		{
			_fadeType = FadeType.FadingOut;
			_fadeTime = 1f;
			OnFadeStarted(FadeType.FadingOut);
		}

		protected virtual void Update()
		{
			// Example: with the 0.3 s default and 0.1 s frames, _fadeTime drops by a third per
			// frame and reaches 0 on the third frame; Clamp01 keeps it from going negative.
			_fadeTime = Mathf.Clamp01(_fadeTime - Time.unscaledDeltaTime / _fadeDuration);
			
			if (_fadeType == FadeType.FadingIn)
			{
				FadeUpdate(_fadeType, 1 - _fadeTime);
				if (_fadeTime <= 0f)
				{
					_fadeType = FadeType.None;
					OnFadeFinished(FadeType.FadingIn);
				}
			} else if (_fadeType == FadeType.FadingOut)
			{
				FadeUpdate(_fadeType, _fadeTime);
				if (_fadeTime <= 0f)
				{
					_fadeType = FadeType.None;
					OnFadeFinished(FadeType.FadingOut);
				}
			}
		}
		
		protected virtual void OnFadeStarted(FadeType fadeType)
		{
		}

		protected virtual void OnFadeFinished(FadeType fadeType)
		{
		}

		protected virtual void FadeUpdate(FadeType fadeType, float fade)
		{
		}
	}
}
