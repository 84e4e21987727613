/*
 * Handles the quick save and quick load buttons. The singleton registers itself with InputManager
 * as the block handler for both buttons on initialization and removes that on destroy. Each frame,
 * when quick save and load are allowed and input is not locked, a save press starts a coroutine
 * that writes the fixed "Quicksave" slot behind a UI animation and input lock, and a load press
 * stages that savegame and starts the game from it. lockCounter lets other code suspend both
 * actions.
 */
using System.Collections;
using UnityEngine;

namespace ProjectAutomata
{
	public class QuicksaveManager : ManagerBehaviour<QuicksaveManager>, IInputButtonBlockHandler
	{
		[GameDataObjectProperty(typeof(InputButton))]
		public InputButton quickSaveButton;
		[GameDataObjectProperty(typeof(InputButton))]
		public InputButton quickLoadButton;
		public string animationName = "autosave-animation";
		public Animator uiAnimation;
		public float uiAnimationSaveDelay;
		public float uiAnimationDisableDelay;

		/// <summary>
		/// Lock and Unlock must be paired; ForceUnlock resets the count. Quick save and load are
		/// refused while isLocked.
		/// </summary>
		private int lockCounter;

		/// <summary>
		/// Only a positive count locks: after one unmatched Unlock the count is -1, and a later
		/// Lock brings it to 0, which still reads as unlocked.
		/// </summary>
		public bool isLocked => lockCounter > 0;

		protected override void InitializeSingletonInstance()
		{
			InputManager.instance.SetBlockHandler(this, quickSaveButton, quickLoadButton);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			InputManager.instance.RemoveBlockHandler(this, quickSaveButton, quickLoadButton);
		}

		/// <summary>
		/// Gives the same answer for either registered button, true exactly when quick save and
		/// load are currently allowed.
		/// </summary>
		public bool ShouldBlock(InputButton button)
		{
			return CanQuickSaveOrLoad();
		}

		public void Update()
		{
			if (!CanQuickSaveOrLoad())
			{
				return;
			}

			// Quicksave takes this lock during its write, so presses are ignored until it releases
			// it.
			if (InputManager.IsInputLocked)
			{
				return;
			}

			if (InputManager.GetButtonDown(quickSaveButton))
			{
				StartCoroutine(Quicksave());
			}

			if (InputManager.GetButtonDown(quickLoadButton))
			{
				Quickload();
			}
		}

		public void Lock()
		{
			lockCounter++;
		}

		public void Unlock()
		{
			lockCounter--;
		}

		public void ForceUnlock()
		{
			lockCounter = 0;
		}

		private bool CanQuickSaveOrLoad()
		{
			return !isLocked && !ManagerBehaviour<TutorialManager>.instance.isTutorialActive && !GameVersion.Get().demo;
		}

		private void Quickload()
		{
			// Without an existing "Quicksave" slot a load press does nothing.
			if (SavegameStorage.SavegameExists("Quicksave"))
			{
				WorldStartupParameters.Stage(new WorldStartupParameters.WorldSourceLoad(SavegameStorage.GetSavegamePath("Quicksave")));
				CachedManagerBehaviour<MainMenu>.instance.StartGame();
			}
		}

		private IEnumerator Quicksave()
		{
			uiAnimation.gameObject.SetActive(true);
			uiAnimation.Play(animationName, -1, 0f);

			yield return new WaitForSecondsRealtime(uiAnimationSaveDelay);

			var savegameSlot = "Quicksave";

			// Input stays locked through the write and three end-of-frame waits; the catch lets a
			// failed save still reach the unlock.
			InputManager.instance.LockInput();

			try
			{
				SavegameStorage.SaveSavegame(savegameSlot, ManagerBehaviour<SavegameManager>.instance.CreateSavegame(),
					SavegameHeader.Create(savegameSlot));
			}
			catch (System.Exception exception)
			{
				Debug.LogError("Quicksave failed! See exception: ");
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
