/*
 * Queues screenshot requests and fulfils them when the camera renders. TakeScreenshot returns a
 * pending handle. The next OnRenderImage copies the rendered image into a new texture for each
 * handle, marks the handle done and clears the queue.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public class ScreenshotHandle
	{
		public Texture2D	tex		= null;
		public bool			isDone	= false;
	}

	public class ScreenshotManager : ManagerBehaviour<ScreenshotManager>
	{
		private List<ScreenshotHandle> handles;

		public void Awake()
		{
			handles = new List<ScreenshotHandle>();
		}

		public ScreenshotHandle TakeScreenshot()
		{
			var handle = new ScreenshotHandle();
			handles.Add(handle);
			return handle;
		}

		public void OnRenderImage(RenderTexture src, RenderTexture dest)
		{
			// The frame is passed through first so the screen image is unchanged. Each pending
			// handle then gets its own Texture2D read from src.
			Graphics.Blit(src, dest);
			foreach (var handle in handles)
			{
				var tex = new Texture2D(src.width, src.height, TextureFormat.ARGB32, false);
				RenderTexture.active = src;
				tex.ReadPixels(new Rect(0, 0, src.width, src.height), 0, 0);
				tex.Apply();
				RenderTexture.active = null;
				handle.tex = tex;
				handle.isDone = true;
			}
			handles.Clear();
		}
	}
}
