/*
 * An asset describing one ambient sound: its clips, and curves that map zoom and shore distance to
 * volume factors, capped by maxVolume.
 */
using UnityEngine;

namespace ProjectAutomata {
	[CreateAssetMenu(menuName = "Rise of Industry/EnvironmentSound")]
	public class EnvironmentSoundDefinition : ScriptableObject
	{
		public AudioClip[] clips;
		public AnimationCurve zoomFunction;
		public AnimationCurve coastFunction;
		[Range(0f, 1f)]
		public float maxVolume = 1f;
	}
}
