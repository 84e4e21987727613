/*
 * Keeps ten camera look-at positions tied to the keypad digits and stores them in savegames. Each
 * Update, when the active mode allows it, Ctrl plus keypad N saves the mode's look-at point into
 * slot N. Keypad N alone moves the camera to slot N if that slot has been set.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class CameraSavedPositions
	{
		private const int SlotCount = 10;

		[SavegameSerialized]
		private bool[] _isSlotSet = new bool[SlotCount];

		[SavegameSerialized]
		private Vector3[] _positions = new Vector3[SlotCount];

		public void SavePosition(int slot, Vector3 position)
		{
			if (slot >= 0 && slot < SlotCount)
			{
				_isSlotSet[slot] = true;
				_positions[slot] = position;
			}
		}

		public bool TryLoadPosition(int slot, out Vector3 position)
		{
			if (slot < 0 || slot >= SlotCount || !_isSlotSet[slot])
			{
				position = Vector3.zero;
				return false;
			}
			position = _positions[slot];
			return true;
		}

		public Vector3 LoadPosition(int slot)
		{
			// An unset or out-of-range slot yields Vector3.zero.
			TryLoadPosition(slot, out var position);
			return position;
		}

		public void Update(CameraManager cameraManager)
		{
			if (!cameraManager.activeMode.canSavePosition)
			{
				return;
			}
			for (int i = 0; i < SlotCount; i++)
			{
				// Relies on the keypad key codes being consecutive, so i = 3 tests Keypad3.
				if (!Input.GetKeyDown(KeyCode.Keypad0 + i))
				{
					continue;
				}
				if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
				{
					SavePosition(i, cameraManager.activeMode.GetLookAtPosition());
					continue;
				}
				if (TryLoadPosition(i, out var position))
				{
					cameraManager.LookAt(position);
				}
			}
		}
	}
}
