using UnityEngine;

namespace ProjectAutomata
{
	//. Pool reserver. Attach this to it so it will create those prefabs in a pool by default
	public class PrefabPoolReserver : MonoBehaviour
	{
		public GameObject[] prefabs;

		public int reserveAmount;

		private void Awake()
		{
			// Runs in Awake, so PrefabPool.instance must already exist when this object wakes.
			foreach (GameObject prefab in prefabs)
			{
				PrefabPool.instance.KeepReserve(reserveAmount, prefab);
			}
		}
	}
}
