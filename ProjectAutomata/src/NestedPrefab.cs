/*
 * Spawns the prefab as a child at local origin on Start, or from the inspector's context menu.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public class NestedPrefab : MonoBehaviour
	{
		public GameObject prefab;

		[ContextMenu("Instantiate")]
		public void Start()
		{
			var g = Instantiate(prefab);
			g.transform.parent = transform;
			g.transform.localPosition = Vector3.zero;
		}
	}
}
