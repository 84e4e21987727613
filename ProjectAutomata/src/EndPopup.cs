/*
 * Hides the popup's parent CanvasGroup at start. Once timeToWait seconds of real time have passed,
 * it shows the popup, freezes the game clock and deactivates the escape handler's object.
 * ContinuePlaying undoes all three and restarts the countdown, so the popup comes back after
 * another wait.
 */
using UnityEngine;

namespace ProjectAutomata
{
public class EndPopup : MonoBehaviour
{
	public int timeToWait;

	CanvasGroup _canvasGroup;
	float _started;
	float _prevTimeScale;

	void Start()
	{
		_canvasGroup = GetComponentInParent<CanvasGroup>();
		_canvasGroup.alpha = 0f;
		_canvasGroup.interactable = false;
		_canvasGroup.blocksRaycasts = false;
        _started = Time.realtimeSinceStartup;
	}

	void Update()
	{
		// realtimeSinceStartup keeps advancing while timeScale is 0; e.g. started at 10 with
		// timeToWait 300, it opens once real time passes 310.
		if(_started + timeToWait < Time.realtimeSinceStartup)
		{
			Open();
			// Disabling stops Update, so Open runs once per countdown.
			enabled = false;
		}
	}

	void Open()
	{
		_canvasGroup.alpha = 1f;
		_canvasGroup.interactable = true;
		_canvasGroup.blocksRaycasts = true;
		// Saved so that Hide restores the speed in effect before opening, rather than a fixed 1.
		_prevTimeScale = Time.timeScale;
		Time.timeScale = 0f;
        EscapeControl.instance.gameObject.SetActive(false);
    }

	void Hide()
	{
		_canvasGroup.alpha = 0f;
		_canvasGroup.interactable = false;
		_canvasGroup.blocksRaycasts = false;
		Time.timeScale = _prevTimeScale;
        EscapeControl.instance.gameObject.SetActive(true);
    }

	public void OpenForums()
	{
		Application.OpenURL("http://www.game-forums.example/forums");
	}

	public void ContinuePlaying()
	{
		Hide();
		// The countdown restarts from now before Update is re-enabled.
		_started = Time.realtimeSinceStartup;
		enabled = true;
	}
}
}
