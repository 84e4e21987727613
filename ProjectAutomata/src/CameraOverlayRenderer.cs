/*
 * Keeps a list of registered overlay cameras, a blit material made from the Hidden/OverlayBlit
 * shader on Start, and cached shader property IDs. OnDestroy releases the material and any
 * temporary render texture.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace ProjectAutomata
{
	public class CameraOverlayRenderer : MonoBehaviour
	{
		private static readonly int screenTex = Shader.PropertyToID("_ScreenTex");

		private static readonly int colorMultiply = Shader.PropertyToID("_ColorMultiply");

		private Material _blitMaterial;

		private Camera _camera;

		private RenderTexture _tmpOverlayTarget;

		private Color _overlayColor;

		private bool _renderOverlay;

		/// <summary>
		/// Duplicates are allowed; RemoveOverlayCamera removes only one occurrence per call.
		/// </summary>
		private List<OverlayCamera> _overlayCameras = new List<OverlayCamera>();

		private void Start()
		{
			_blitMaterial = new Material(Shader.Find("Hidden/OverlayBlit"));
			_camera = GetComponent<Camera>();
		}

		private void OnDestroy()
		{
			Object.DestroyImmediate(_blitMaterial);
			if (_tmpOverlayTarget)
			{
				Object.Destroy(_tmpOverlayTarget);
			}
		}

		public void AddOverlayCamera(OverlayCamera camera)
		{
			_overlayCameras.Add(camera);
		}

		public void RemoveOverlayCamera(OverlayCamera camera)
		{
			_overlayCameras.Remove(camera);
		}
	}
}
