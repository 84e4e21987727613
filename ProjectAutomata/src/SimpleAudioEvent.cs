/*
 * An audio event asset that plays one of its clips on the given source, with volume and pitch
 * drawn at random from the configured ranges.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Audio Events/Simple")]
	public class SimpleAudioEvent : AudioEvent
	{
		public AudioClip[] clips;

		[MinMaxRange(0, 1)]
		public RangedFloat volume;

		[MinMaxRange(0, 2)]
		public RangedFloat pitch;

		public AudioMixerGroup mixerGroup;

		public override void Play(AudioSource source, int seed = 0, float baseVolume = 1f)
		{
			// With no clips, nothing plays and the source is left unchanged.
			if (clips.Length == 0)
				return;
			source.outputAudioMixerGroup = mixerGroup;
			// Seed 0 picks a clip at random. Otherwise seed 1 selects clip 0 and larger seeds
			// wrap; for example, seed 5 with 3 clips gives clip 1.
			source.clip = clips[seed == 0 ? UnityEngine.Random.Range(0, clips.Length) : Mathf.Abs(seed - 1) % clips.Length];
			source.volume = baseVolume * UnityEngine.Random.Range(volume.minValue, volume.maxValue);
			source.pitch = UnityEngine.Random.Range(pitch.minValue, pitch.maxValue);
			source.Play();
		}
	}
}
