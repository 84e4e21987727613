/*
 * Copies settings from one GameObject to another by pairing their ICopyableSettings components by
 * position in GetComponents order. Each source component writes its settings into the target
 * component at the same index.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public static class CopyableSettingsUtil
	{
		public static void CopySettings(GameObject source, GameObject target)
		{
			var sourceCopyableSettings = ListPool<ICopyableSettings>.Get();
			var targetCopyableSettings = ListPool<ICopyableSettings>.Get();
			
			source.GetComponents(sourceCopyableSettings);
			target.GetComponents(targetCopyableSettings);

			for (int i = 0; i < sourceCopyableSettings.Count; i++)
			{
				var asComponent = sourceCopyableSettings[i];
				var targetAsComponent = i < targetCopyableSettings.Count ? targetCopyableSettings[i] : null;
				
				// A missing or mismatched pair stops the copy, but pairs before it have already
				// been written. Extra components on the target are ignored.
				if (asComponent == null || targetAsComponent == null || asComponent.GetType() != targetAsComponent.GetType())
				{
					Debug.LogError("Tried to copy settings from an object that has other types returned by GetComponents. Skipping copy!");
					return;
				}
				
				asComponent.WriteMySettingsTo(targetAsComponent);
			}
			
			ListPool<ICopyableSettings>.Return(sourceCopyableSettings);
			ListPool<ICopyableSettings>.Return(targetCopyableSettings);
		}
	}
}
