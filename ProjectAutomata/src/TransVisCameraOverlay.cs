/*
 * Overlay camera that renders its layers into a half-resolution render texture and, after each
 * render, publishes it as the global shader texture TransVisMask. Shadows are disabled only for
 * this camera's render and the previous quality setting is restored afterwards. The texture is
 * rebuilt whenever the main camera's pixel size changes and is destroyed together with the
 * component.
 */
using System;
using UnityEngine;

namespace ProjectAutomata
{
	public class TransVisCameraOverlay : OverlayCamera
	{
		private static readonly int TransVisMask = Shader.PropertyToID("TransVisMask");

		private RenderTexture _transportMask;

		private ShadowQuality _shadowQuality;

		protected void OnDestroy()
		{
			UnityEngine.Object.Destroy(_transportMask);
		}

		protected void OnPreRender()
		{
			_shadowQuality = QualitySettings.shadows;
			QualitySettings.shadows = ShadowQuality.Disable;
		}

		protected void OnPostRender()
		{
			Shader.SetGlobalTexture(TransVisMask, _transportMask);
			QualitySettings.shadows = _shadowQuality;
		}

		protected override void Update()
		{
			base.Update();
			int maskWidth = mainCamera.pixelWidth / 2;
			int maskHeight = mainCamera.pixelHeight / 2;
			// A 1920x1080 main camera gives a 960x540 mask; after a resize, the old texture is
			// destroyed and a new one created.
			if (!_transportMask || _transportMask.width != maskWidth || _transportMask.height != maskHeight)
			{
				if (_transportMask)
				{
					UnityEngine.Object.DestroyImmediate(_transportMask);
				}
				_transportMask = new RenderTexture(maskWidth, maskHeight, 8, RenderTextureFormat.ARGB32);
			}
			overlayCamera.targetTexture = _transportMask;
			overlayCamera.allowMSAA = false;
			overlayCamera.depthTextureMode = DepthTextureMode.DepthNormals;
		}
	}
}
