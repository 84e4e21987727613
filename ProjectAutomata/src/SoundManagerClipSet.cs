/*
 * Base for named sound sets. Each subclass supplies a map from sound name to AudioEvent through
 * GetClips.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	public abstract class SoundManagerClipSet : ScriptableObject
	{
		protected Dictionary<string, AudioEvent> clips;

		public abstract Dictionary<string, AudioEvent> GetClips();
	}
}
