/*
 * Plays an intro video into a screen-sized RenderTexture shown on a RawImage. It loads sceneToLoad
 * once the player clicks or presses Escape, Space or Return, once the video ends, or at Start when
 * GameOptions.skipIntro is set.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ProjectAutomata
{
	public class IntroScene : MonoBehaviour
	{
		[Header("Config")]
		public string sceneToLoad;
		public float delay;

		[Header("UI refs")]
		public VideoPlayer videoPlayer;
		public RawImage uiImage;

		private RenderTexture rt;

		public void Start()
		{
			if (GameOptions.skipIntro)
			{
				OnDone();
			}
			else
			{
				StartCoroutine(StartRoutine());
			}
		}

		private System.Collections.IEnumerator StartRoutine()
		{
			// The render texture is created one frame after Start rather than during it.
			yield return null;
			
			rt = new RenderTexture(Screen.width, Screen.height, 0);
			videoPlayer.targetTexture = rt;
			uiImage.texture = rt;
		}
		
		public void Update()
		{
			if (CheckInput() || CheckFinished())
			{
				// Update calls this on each frame the condition holds while this object still
				// exists.
				OnDone();
			}
		}

		private bool CheckInput()
		{
			return Input.GetMouseButtonDown(0) ||
			       Input.GetMouseButtonDown(1) ||
			       Input.GetKeyDown(KeyCode.Escape) ||
			       Input.GetKeyDown(KeyCode.Space) ||
			       Input.GetKeyDown(KeyCode.Return);
		}

		private bool CheckFinished()
		{
			// Requiring rt means the video is not treated as finished before StartRoutine has
			// attached the texture.
			return videoPlayer.isPrepared && !videoPlayer.isPlaying && rt;
		}

		private void OnDone()
		{
			SceneManager.LoadScene(sceneToLoad);
		}

		public void OnDestroy()
		{
			Destroy(rt);
		}
	}
}
