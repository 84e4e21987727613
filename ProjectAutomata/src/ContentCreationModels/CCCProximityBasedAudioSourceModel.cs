/*
 * Copies audio settings onto a ProximityBasedAudioSource and resolves audioEvent by name to an
 * AudioEvent asset. Priority, volume, pitch and the queueOnAwake and loop flags pass through
 * unchanged.
 */
namespace ProjectAutomata.ContentCreationModels
{
	public class CCCProximityBasedAudioSourceModel : ContentCreationComponentModel<ProximityBasedAudioSource>
	{
		/* fields */
		public float priority;
		public string audioEvent;
		public float volume;
		public float pitch;
		public bool queueOnAwake;
		public bool loop;
		
		
		/* load data */
		protected override void _LoadData(ProximityBasedAudioSource component) {
			
			component.priority = priority;
			component.audioEvent = ContentCreationUtil.ResolveGameDataAsset<AudioEvent>(audioEvent);
			component.volume = volume;
			component.pitch = pitch;
			component.queueOnAwake = queueOnAwake;
			component.loop = loop;
		}
	}
}
