/*
 * Measures play time per game module and accumulates it in PlayerPrefs. Timing starts once the
 * world is fully ready, and on destroy the session's elapsed time is added to the module's stored
 * total under a key made of a fixed prefix, an underscore and the module id.
 */
using System;
using UnityEngine;

namespace ProjectAutomata {
	public class PlaytimeRecorder : ManagerBehaviour<PlaytimeRecorder>, ILateWorldReadyListener {
		private const string TIME_KEY_PREFIX = "ReviewTimePlayed";
		private DateTime? _startTime;


		public static TimeSpan GetTotalPlayTime(GameModule module) {
			var timeKey = GetPlayerPrefsKey(module);
			// A module with no stored value counts as zero; the total is stored as TimeSpan text
			// and parsed back.
			return TimeSpan.Parse(PlayerPrefs.GetString(timeKey, TimeSpan.Zero.ToString()));
		}
		
		private static string GetPlayerPrefsKey(GameModule module) {
			return TIME_KEY_PREFIX + "_" + module.id;
		}

		public TimeSpan GetSessionTime() {
			// Throws when no session is running, that is before the world is ready or after
			// tracking stopped.
			if (_startTime == null) throw new InvalidOperationException();
			return DateTime.UtcNow - _startTime.Value;
		}

		private void UpdateCurrentModuleTotalPlayTime() {
			// Without a module repository nothing is saved, and the session time is dropped once
			// _startTime is cleared.
			if (CachedManagerBehaviour<GameModuleRepository>.instance == null) {
				return;
			}

			var module = CachedManagerBehaviour<GameModuleRepository>.instance.currentModule;
			var timePlayed = GetTotalPlayTime(module) + GetSessionTime();
			var timeKey = GetPlayerPrefsKey(module);
			PlayerPrefs.SetString(timeKey, timePlayed.ToString());
		}

		private void StartTrackingTime() {
			_startTime = DateTime.UtcNow;
		}

		private void StopTrackingTime() {
			// Only a started session is added, so destroying before the world is ready writes
			// nothing.
			if (_startTime != null) {
				UpdateCurrentModuleTotalPlayTime();
			}
			_startTime = null;
		}

		protected override void OnDestroy() {
			StopTrackingTime();
			base.OnDestroy();
		}

		public void OnLateWorldBecameReady(bool isLoadedFromSavegame) {
			StartTrackingTime();
		}
	}
}
