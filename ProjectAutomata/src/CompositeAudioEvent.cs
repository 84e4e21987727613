/*
 * An audio event asset that plays one of several child events, picked at random in proportion to
 * each entry's weight.
 */
using UnityEngine;

namespace ProjectAutomata
{
	[CreateAssetMenu(menuName = "Audio Events/Composite")]
	public class CompositeAudioEvent : AudioEvent
	{
		[System.Serializable]
		public struct CompositeEntry
		{
			public AudioEvent Event;
			public float Weight;
		}

		public CompositeEntry[] Entries;

		public override void Play(UnityEngine.AudioSource source, int seed = 0, float baseVolume = 1f)
		{
			float totalWeight = 0;
			for (int i = 0; i < Entries.Length; i++)
			{
				totalWeight += Entries[i].Weight;
			}
			// Walks the entries, subtracting weights until rand fits. With weights 1 and 3, rand
			// 2.5 skips the first (2.5 > 1, leaving 1.5) and plays the second. The seed is not
			// forwarded; children get 0.
			float rand = Random.Range(0, totalWeight);
			for (int i = 0; i < Entries.Length; i++)
			{
				if (rand > Entries[i].Weight)
				{
					rand -= Entries[i].Weight;
				}
				else
				{
					Entries[i].Event.Play(source, 0, baseVolume);
					break;
				}
			}
		}
	}
}
