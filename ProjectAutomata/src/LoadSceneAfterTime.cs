/*
 * Loads sceneName after time seconds through Invoke, or at once when a skip key is pressed or,
 * with skipOnClick set, a mouse button is held. An early load cancels the pending Invoke.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
	public class LoadSceneAfterTime : MonoBehaviour
	{
		public KeyCode[] skipKeys = new KeyCode[]{KeyCode.Space, KeyCode.Escape};
		public bool skipOnClick = true;
		public string sceneName;
		public float time;

		public void Start()
		{
			Invoke("LoadScene", time);
		}

		private void Update()
		{
			if(skipOnClick)
			{
				// GetMouseButton is true while the button is held, so this fires on every frame it
				// stays down.
				if(Input.GetMouseButton(0) || Input.GetMouseButton(1))
				{
					CancelInvoke("LoadScene");
					LoadScene();
				}
			}

			foreach(KeyCode skipKey in skipKeys)
			{
				if(Input.GetKeyDown(skipKey))
				{
					CancelInvoke("LoadScene");
					LoadScene();
				}
			}
		}

		private void LoadScene()
		{
			SceneManager.LoadScene(sceneName);
		}
	}
}
