/*
 * Secondary camera that copies the main camera every frame but renders only its own layers, with
 * its own clear flags. While enabled, it is registered with the overlay renderer found on the main
 * camera. When renderToTextureOnTop is set, its camera component is disabled so it does not render
 * by itself.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[RequireComponent(typeof(Camera))]
	public class OverlayCamera : MonoBehaviour
	{
		public Camera overlayCamera { get; private set; }

		public bool renderToTextureOnTop;

		[SerializeField]
		protected Camera mainCamera;

		[SerializeField]
		private LayerMask _layers;

		[SerializeField]
		private CameraClearFlags _clearFlags;

		private CameraOverlayRenderer _overlayRenderer;

		public virtual Color GetMultiplyColor()
		{
			return Color.white;
		}

		private void OnEnable()
		{
			// Awake runs before the first OnEnable, so the renderer lookup has already happened
			// here; the check skips registration when the main camera has none.
			if (_overlayRenderer)
			{
				_overlayRenderer.AddOverlayCamera(this);
			}
		}

		private void OnDisable()
		{
			if (_overlayRenderer)
			{
				_overlayRenderer.RemoveOverlayCamera(this);
			}
		}

		protected virtual void Awake()
		{
			_overlayRenderer = mainCamera.GetComponent<CameraOverlayRenderer>();
			overlayCamera = GetComponent<Camera>();
			overlayCamera.enabled = !renderToTextureOnTop;
		}

		protected virtual void Update()
		{
			// CopyFrom overwrites every camera setting, so the layer mask and clear flags must be
			// reapplied after it each frame.
			overlayCamera.CopyFrom(mainCamera);
			overlayCamera.cullingMask = _layers;
			overlayCamera.clearFlags = _clearFlags;
		}
	}
}
