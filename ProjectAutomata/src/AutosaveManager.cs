/*
 * Counts real time each frame while autosaving is allowed (no active tutorial and not a demo
 * build), and once the count reaches GameOptions.autosaveInterval it starts a coroutine that shows
 * a UI animation, writes a savegame to an "Autosave" slot named from autosaveSlotId, and hides the
 * animation again. Update advances the slot number after each trigger, so slots are reused in
 * turn.
 */
using System.Collections;
using UnityEngine;

namespace ProjectAutomata
{
	public class AutosaveManager : ManagerBehaviour<AutosaveManager>
	{
		public int autosaveSlotId = 1;
		public string animationName = "autosave-animation";
		[Header("Debug")] public float timePassedSinceLastAutosave;
		public Animator uiAnimation;
		public float uiAnimationSaveDelay;
		public float uiAnimationDisableDelay;

		public void Update()
		{
			if (!CanAutoSave())
			{
				return;
			}

			// Unscaled time keeps the interval counting in real seconds whatever Time.timeScale
			// is, including while the game is paused.
			timePassedSinceLastAutosave += Time.unscaledDeltaTime;

			if (timePassedSinceLastAutosave >= GameOptions.autosaveInterval)
			{
				try
				{
					StartCoroutine(Autosave());
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}

				// Wraps back to 1 past the configured count, e.g. with autosaveSlots = 3 the ids
				// cycle 1, 2, 3, 1.
				autosaveSlotId++;

				if (autosaveSlotId > GameOptions.autosaveSlots)
				{
					autosaveSlotId = 1;
				}

				// Reset even if starting the coroutine threw, so a failure does not retrigger on
				// every following frame.
				timePassedSinceLastAutosave = 0.0f;
			}
		}

		private bool CanAutoSave()
		{
			return !ManagerBehaviour<TutorialManager>.instance.isTutorialActive && !GameVersion.Get().demo;
		}

		private IEnumerator Autosave()
		{
			uiAnimation.gameObject.SetActive(true);
			uiAnimation.Play(animationName, -1, 0f);

			yield return new WaitForSecondsRealtime(uiAnimationSaveDelay);

			var savegameSlot = "Autosave " + autosaveSlotId;

			// Input stays locked through the write and three end-of-frame waits; the catch above
			// lets a failed save still reach the unlock.
			InputManager.instance.LockInput();

			try
			{
				SavegameStorage.SaveSavegame(savegameSlot, ManagerBehaviour<SavegameManager>.instance.CreateSavegame(),
					SavegameHeader.Create(savegameSlot));
			}
			catch (System.Exception exception)
			{
				Debug.LogError("Savegame exception on autosave!");
				Debug.LogException(exception);
			}

			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			InputManager.instance.UnlockInput();

			yield return new WaitForSecondsRealtime(uiAnimationDisableDelay);
			uiAnimation.gameObject.SetActive(false);
		}
	}
}
