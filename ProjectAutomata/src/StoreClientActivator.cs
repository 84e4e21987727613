/*
 * Keeps one activator alive across scene loads, destroys any duplicates, and spawns
 * gogGalaxyManager.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class StoreClientActivator : MonoBehaviour
	{
		public GogGalaxyManager gogGalaxyManager;
		private void Awake()
		{
			if (FindObjectsOfType<StoreClientActivator>().Length > 1)
			{
				Destroy(gameObject);
				return;
			}
			// DontDestroyOnLoad only works on root objects, so the object is detached first.
			transform.SetParent(null);
			DontDestroyOnLoad(gameObject);
			Instantiate(gogGalaxyManager);
		}
	}
}
