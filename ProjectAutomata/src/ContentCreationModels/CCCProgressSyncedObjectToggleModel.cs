/*
 * Builds the target list of a ProgressSyncedObjectToggle from content entries. Each ConfigEntry
 * names a child object. _LoadData maps every entry through Get, which finds that child by name
 * under the component's game object. Get then copies onlyIfWorking and progress into a new runtime
 * ConfigEntry.
 */
using System.Linq;


namespace ProjectAutomata.ContentCreationModels
{
	[ContentCreationComponentModel(componentType=typeof(ProgressSyncedObjectToggle))]
	public class CCCProgressSyncedObjectToggleModel : ContentCreationComponentModel<ProgressSyncedObjectToggle>
	{
		public class ConfigEntry
		{
			public string target;
			public bool onlyIfWorking = true;
			public float progress;

			public ProgressSyncedObjectToggle.ConfigEntry Get(UnityEngine.GameObject go) {
				return new ProgressSyncedObjectToggle.ConfigEntry() {
					target = Utils.FindChildWithName(go, target).gameObject,
					onlyIfWorking = onlyIfWorking,
					progress = progress
				};
			}
		}
		
		/* fields */
		public ConfigEntry[] targets;
		
		/* load data */
		protected override void _LoadData(ProgressSyncedObjectToggle component) {
			component.targets = targets.Select(t => t.Get(component.gameObject)).ToArray();
		}
	}
}
