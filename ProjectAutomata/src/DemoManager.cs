/*
 * In demo mode, waits until the main menu reports being in game, then a further demoTime real-time
 * seconds, and shows the demo popup; otherwise the component destroys itself in Awake.
 * OpenMainMenu loads mainMenuScene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ProjectAutomata
{
	public class DemoManager : ManagerBehaviour<DemoManager>
	{
		[Header("Configuration")] public bool isDemoMode;

		public float demoTime;

		[GameDataObjectProperty(typeof(Building), null)]
		public Building[] enabledBuildings;

		public string mainMenuScene;

		public void Awake()
		{
			if (!isDemoMode)
			{
				Destroy(this);
				return;
			}
			base.StartCoroutine(DemoWait(demoTime));
		}

		private IEnumerator DemoWait(float time)
		{
			while (!CachedManagerBehaviour<MainMenu>.instance.isIngame)
			{
				yield return new WaitForEndOfFrame();
			}
			// WaitForSecondsRealtime ignores Time.timeScale, so pausing or hyperspeed does not
			// change the demo length.
			yield return new WaitForSecondsRealtime(time);
			DemoPopup.instance.popupObject.SetActive(true);
		}

		public void OpenMainMenu()
		{
			SceneManager.LoadScene(mainMenuScene);
		}
	}
}
