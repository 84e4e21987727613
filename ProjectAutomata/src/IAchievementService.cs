/*
 * Store for achievements and stats with an Initialize step and an initialized flag, a data request
 * whose arrival is signalled by onDataReceived, and get and set calls keyed by string id; stats
 * can be written as int or float.
 */
using System;

namespace ProjectAutomata
{
	public interface IAchievementService
	{
		bool initialized { get; }

		event Action onDataReceived;

		bool Initialize();

		void RequestData();

		bool GetAchievement(string id);

		void SetAchievement(string id);

		void SetStat(string id, float value);

		void SetStat(string id, int value);

		float GetStat(string name, bool integer = false);
	}
}
