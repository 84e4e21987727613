/*
 * Base asset type for a playable sound definition that configures and starts a given AudioSource.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace ProjectAutomata
{
	public abstract class AudioEvent : ScriptableObject
	{
		public abstract void Play(AudioSource source, int seed = 0, float volume = 1f);
	}
}
