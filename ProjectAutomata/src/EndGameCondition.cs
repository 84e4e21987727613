/*
 * Base asset for one way a game can end, with a title, a description, a stat and an end type.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class EndGameCondition : ScriptableObject
	{
		public Stat stat;
		public EndgameType type;
		public abstract bool Check();
		public abstract string GetTitle();
		public abstract string GetDescription();
	}
}
